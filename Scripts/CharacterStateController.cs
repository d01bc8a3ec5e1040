/*
 * Keeps the character's game state in step with the animation controller and moves its transform
 * during scripted moves. Update does per-state work first: steering and ragdoll during RunJump,
 * one-time effects in Hit and Throw, and easing back to the origin in JumpBack. It then adopts the
 * animation controller's state and fires the callback on change. SetState pushes a requested state
 * into the animation controller and resets the one-shot flags. LateUpdate runs the controller's
 * late update, then head aiming, then IK.
 */
using UnityEngine;

public class CharacterStateController : MonoBehaviour
{
  /// <summary>
  /// RunJump switches to Hang once the jump animation time reaches this value; GetRunJumpTimes
  /// reports it as the end time.
  /// </summary>
  const float kRunJumpMaxTime = 0.9f;

  public delegate void OnStateChange();

  eGameState gameState;
  /// <summary>
  /// Seconds in the current state, reset on every state change.
  /// </summary>
  float gameStateTime;

  public GameObject charcter;
  AnimationController animationController;
  public GameObject mainCamera;
  /// <summary>
  /// The ragdoll, broken-glass and cup flags are cleared in SetState when their state starts, so
  /// each effect happens once per entry.
  /// </summary>
  bool ragdollEnabled;
  public float bodyLookFactor = 0;
  bool brokenGlassSpawned;
  FlyingCup cup;
  bool cupSpawned;
  public GUIController guiController;
  HeadAim headAim;

  /// <summary>
  /// Eased weight for looking at a marker: LookAtTarget targets 1, while SetState and ActivateLook
  /// target 0. It caps the neck factor in LateUpdate.
  /// </summary>
  Blend lookAtMarkerBlend = new Blend(5.0f, 0.0f);

  OnStateChange onStateChangeCallback;

  AnimationState asLookActivate;
  AnimationState asLookDeactivate;
  AnimationState asLookDeactivateInstant;

  public void SetOnStateChangeCallback(OnStateChange callback) {
    onStateChangeCallback = callback;
  }

  /// <summary>
  /// Lets every skinned mesh and animation under the character keep updating off screen, and caches
  /// three look states from this object's own Animation component for the look methods.
  /// </summary>
  void Awake() {
    {
      SkinnedMeshRenderer[] renderers = charcter.GetComponentsInChildren<SkinnedMeshRenderer>();

      foreach(SkinnedMeshRenderer renderer in renderers) {
        renderer.updateWhenOffscreen = true;
      }
    }
    {
      Animation[] animations = charcter.GetComponentsInChildren<Animation>();

      foreach(Animation animation in animations) {
        animation.animateOnlyIfVisible = false;
      }

      asLookActivate = animation["StandActivateLook"];
      asLookDeactivate = animation["StandDeactivateLook"];
      asLookDeactivateInstant = animation["StandDeactivateLookInstant"];
    }
  }

  // Use this for initialization
  void Start()
  {
    animationController = charcter.GetComponent<AnimationController>();
    // Start runs after Awake, so the look states are cached by then; gameState still holds its
    // default value here.
    animationController.Init(gameState);

    headAim = new HeadAim(GetComponent<HeadLookController>(), mainCamera.transform, animationController.ragdollController.transform);
  }

  public void GetRunJumpTimes(out float runJumpAnimationTime, out float offGroundStartTime, out float endTime)
  {
    float unused;
    // offGroundStartTime comes from the animation, while endTime is the fixed kRunJumpMaxTime.
    animationController.GetRunJumpTime(out runJumpAnimationTime, out unused, out offGroundStartTime);
    endTime = kRunJumpMaxTime;
  }

  // Update is called once per frame
  void Update()
  {
    gameStateTime += Time.deltaTime;

    if(gameState == eGameState.RunJump) {
      float time;
      float deltaTime;
      float offGroundTime;
      animationController.GetRunJumpTime(out time, out deltaTime, out offGroundTime);

      float ragdollStartTime = 0.6f;
      // Past 0.6 s into the jump, the ragdoll is enabled once and given a single impulse along the
      // camera's downward axis.
      if(time > ragdollStartTime && !ragdollEnabled) {
        animationController.EnableRagdoll();

        Vector3 dir = mainCamera.transform.TransformDirection(-Vector3.up);
        animationController.AddForce(dir * 10.0f, ForceMode.Impulse);
        ragdollEnabled = true;
      }

      bool lastFrame = (time >= kRunJumpMaxTime);
      // Closes the fraction deltaTime / time-left of the remaining gap. Example: 0.1 s left and a
      // 0.02 s frame moves 20% closer, and the last frame snaps fully.
      float correctionSpeed = lastFrame ? 1.0f : Mathf.Min(1.0f, deltaTime / (kRunJumpMaxTime - time));

      Vector3 targetPosition;
      Quaternion targetRotation;
      animationController.GetRunJumpTarget(out targetPosition, out targetRotation);
      Vector3 deltaPos = targetPosition - charcter.transform.position;

      // Before leaving the ground, the character moves along its own flattened forward scaled to
      // the target distance, ramped in by time / offGroundTime, rather than straight at the
      // target.
      bool onGround = (time < offGroundTime);
      if(onGround) {
        Vector3 oldDir = animationController.transform.forward;
        oldDir.y = 0.0f;
        float l = oldDir.magnitude;
        // Skips rescaling when the flattened forward is near zero, avoiding a divide by almost
        // nothing.
        if(l > 0.00001f) {
          oldDir = oldDir / l * deltaPos.magnitude;
        }
        float blendFactor = time / offGroundTime;

        charcter.transform.position += oldDir * correctionSpeed * blendFactor;
      } else {
        charcter.transform.position += deltaPos * correctionSpeed;
      }

      Quaternion oldRotation = charcter.transform.rotation;
      // On the ground the character turns to face the target horizontally, at a rate that finishes
      // by offGroundTime instead of kRunJumpMaxTime.
      if(onGround) {
        Vector3 dir = deltaPos;
        dir.y = 0.0f;
        if(dir.magnitude > 0.00001f) {
          dir.Normalize();
          targetRotation = Quaternion.LookRotation(dir, Vector3.up);
          correctionSpeed = Mathf.Min(1.0f, deltaTime / (offGroundTime - time));
        }
      }

      targetRotation = MathUtils.MatchDirection(targetRotation, oldRotation);
      charcter.transform.rotation = Quaternion.Slerp(oldRotation, targetRotation, correctionSpeed);

      if(lastFrame) {
        SetState(eGameState.Hang);
      }
    } else if(gameState == eGameState.Hit) {
      // Broken glass appears once per Hit after impact, at limb 0's viewport position on the
      // camera found on mainCamera's parent.
      if(!brokenGlassSpawned && animationController.IsAfterHitImpact()) {
        Vector3 position = animationController.GetLimbPosition(0);
        var camera = mainCamera.transform.parent.gameObject.camera;
        Vector3 screenPosition = camera.WorldToViewportPoint(position);
        guiController.SpawnBrokenGlass(screenPosition, camera.aspect);
        brokenGlassSpawned = true;
      }
    } else if(gameState == eGameState.Throw) {
      // The flag is set even without a tracked object, so no cup appears later in that throw. The
      // spawned copy leaves the hand's cup in place.
      if(!cupSpawned && animationController.IsAfterThrowTime()) {
        cupSpawned = true;
        var cupGo = charcter.transform.FindChild("CATRigPelvis/CATRigSpine/CATRigHub002/CATRigRArm1/CATRigRArm2/CATRigRArmPalm/Cup").gameObject;
        if (TrackableEventHandler.hasTrackingObject) {
          var cupInstance = (GameObject) Instantiate(cupGo);
          cupInstance.transform.localScale = Vector3.one * 0.0254f;
          cupInstance.transform.localPosition = cupGo.transform.position;
          cupInstance.AddComponent<FlyingCup>();
          cup = cupInstance.GetComponent<FlyingCup>();
          cup.SetTarget(mainCamera.transform, guiController);
        }
      }
    } else if(gameState == eGameState.JumpBack) {
      float time;
      float deltaTime;
      float jumpOffTime;
      float onGroundTime;
      float correctionSpeed;
      animationController.GetJumpBackTime(out time, out deltaTime, out jumpOffTime, out onGroundTime);

      // After jumpOffTime the character is unparented and eased to the world origin keeping only
      // yaw; past onGroundTime it snaps there.
      if(time > jumpOffTime) {
        Transform transform = charcter.transform;
        if(transform.parent != null) {
          transform.parent = null;
        }

        if(time > onGroundTime) {
          transform.localEulerAngles = new Vector3(0.0f, transform.localEulerAngles.y, 0.0f);
          transform.position = Vector3.zero;
        } else {
          // Same remaining-time rate as in RunJump, reaching the origin at onGroundTime.
          correctionSpeed = Mathf.Min(1.0f, deltaTime / (onGroundTime - time));

          Quaternion localRotation = transform.rotation;
          Quaternion targetLocalRotation = Quaternion.Euler(0.0f, transform.localEulerAngles.y, 0.0f);

          targetLocalRotation = MathUtils.MatchDirection(targetLocalRotation, localRotation);

          Vector3 localPosition = Vector3.zero;

          transform.localRotation = Quaternion.Slerp(localRotation, targetLocalRotation, correctionSpeed);
          transform.localPosition = Vector3.Lerp(transform.localPosition, localPosition, correctionSpeed);
        }
      }
    }

    // The animation controller has the final say on the state each frame; the callback fires only
    // when its state differs from the stored one.
    eGameState newState = animationController.GetState();
    bool stateChanged = (newState != gameState);
    gameState = newState;

    if(stateChanged) {
      gameStateTime = 0;
      if(onStateChangeCallback != null) {
        onStateChangeCallback();
      }
    }
  }

  public eGameState GetState() {
    return gameState;
  }

  public float GetGameStateTime() {
    return gameStateTime;
  }

  /// <summary>
  /// Stores the state before telling the animation controller, so the comparison in Update sees no
  /// change unless the controller reports otherwise. It clears the marker look and ends any long
  /// look, instantly for Punch. The callback fires on every call, even if the state is unchanged.
  /// </summary>
  public void SetState(eGameState gs) {
    lookAtMarkerBlend.target = 0.0f;
    gameState = gs;
    gameStateTime = 0;

    animationController.SetGameState(gs);

    DeactivateLongLook(gs == eGameState.Punch);

    switch(gameState) {
    case eGameState.Stand:
    case eGameState.SitIdle:
      break;
    case eGameState.RunJump:
      ragdollEnabled = false;
      break;
    case eGameState.Hit:
      brokenGlassSpawned = false;
      break;
    case eGameState.Throw:
      cupSpawned = false;
      break;
    case eGameState.JumpBack:
      cupSpawned = false;
      break;
    default:
      break;
    }

    if(onStateChangeCallback != null) {
      onStateChangeCallback();
    }
  }

  public void ActivateLook(string lookName) {
    // The named look cross-fades only if the long-look activation is not playing; the marker
    // weight drops either way.
    if(!asLookActivate.enabled) {
      animation.CrossFade(lookName, 0.1f);
    }
    lookAtMarkerBlend.target = 0;
  }

  public void ActivateLongLook() {
    if(!asLookActivate.enabled) {
      animationController.SetDisableIdles(true);
      animation.CrossFade(asLookActivate.name, 0.3f);
    }
  }

  public void DeactivateLongLook(bool instant) {
    // Idles are re-enabled in every case; the reverse animation plays only while the activation is
    // playing.
    animationController.SetDisableIdles(false);
    if(asLookActivate.enabled) {
      if(instant) {
        animation.CrossFade(asLookDeactivateInstant.name, 0.1f);
      } else {
        animation.CrossFade(asLookDeactivate.name, 0.3f);
      }
    }
  }

  public void LookAtTarget() {
    animation.CrossFade("StandLook3", 0.1f);
    lookAtMarkerBlend.target = 1;
  }

  public float GetLookAtCameraFactor() {
    float headLookFactor = animationController.GetHeadIkFactor();

    float charLookFactor = bodyLookFactor;
    // In Throw and Stand the larger of bodyLookFactor and the head IK factor is used; elsewhere
    // bodyLookFactor alone.
    if(gameState == eGameState.Throw || gameState == eGameState.Stand) {
      charLookFactor = Mathf.Max(charLookFactor, headLookFactor);
    }
    return charLookFactor;
  }

  void LateUpdate() {
    // Order matters: the blend advances first, the animation controller's late update runs before
    // aiming reads its factors, and IK is applied last.
    lookAtMarkerBlend.Update();

    animationController.ExternalLateUpdate();

    float headLookFactor = animationController.GetHeadIkFactor();
    float charLookFactor = GetLookAtCameraFactor();

    // The neck follows only as far as both the marker blend and the look factor allow.
    float neckFactor = Mathf.Min(lookAtMarkerBlend.value, charLookFactor);
    headAim.LateUpdate(headLookFactor, charLookFactor, neckFactor, animationController.GetRagdollFactor());

    animationController.ApplyIk();
  }
}
