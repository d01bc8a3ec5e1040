public partial class CreateTextures : UnityEngine.MonoBehaviour
{
    public UnityEngine.Color lightAmbient;
    public UnityEngine.Color lightColor;
    public int lightType;
    public UnityEngine.Material material;
    /// <summary>
    /// Each old field has the same type as the public light field of the same name.
    /// </summary>
    private UnityEngine.Color oldLightAmbient;
    private UnityEngine.Color oldLightColor;
    private int oldLightType;
    private UnityEngine.Texture2D texture;
}
