// Stand-in for the AR tracking library's virtual button: a type only, as the scripts name it.
using UnityEngine;

public class VirtualButtonBehaviour : MonoBehaviour
{
}
