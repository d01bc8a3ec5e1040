/*
 * Drives a character's mood-based reactions with two values: a committed rage clamped to [0,1] and
 * an accumulatedRage buffer that can go negative. State changes, camera placement, device input
 * and shots raise or lower them. While no actions are queued, Update keeps adding to the buffer
 * until it passes ±0.1, then picks a negative or positive reaction from weighted tables chosen by
 * rage. The reaction queues timed BehaviourAction entries and usually folds the buffer into rage.
 * ProcessActions runs each due entry through the CharacterStateController, AnimationController and
 * MaterialBlendController set in Init, so Init must run before Update or TakeShot.
 */
using UnityEngine;
using System.Collections;
using System;

public class CharacterBehaviour
{
  /// <summary>
  /// Committed rage, kept in [0,1] by SetState and ConsumeAccumulatedRage; it picks the probability
  /// row in the reaction tables and the character-change chance.
  /// </summary>
  private float rage;
  /// <summary>
  /// Pending rage built per frame or per shot, possibly negative; its sign beyond ±0.1 decides
  /// between negative and positive reactions, and ConsumeAccumulatedRage moves it into rage.
  /// </summary>
  private float accumulatedRage;

  /// <summary>
  /// Last state given to SetState; it selects both the per-frame rage rule in Update and which
  /// reaction a threshold crossing triggers.
  /// </summary>
  private eGameState state;

  private GameObject character;
  private AnimationController animationController;
  private MaterialBlendController materialBlendController;

  // Reference to logic actor
  private CharacterStateController characterStateController;

  private Camera mainCamera;

  /// <summary>
  /// Pending BehaviourAction items with due times; SetState empties it, and Update only gathers
  /// rage or starts reactions while it is empty.
  /// </summary>
  private ArrayList actions = new ArrayList();

  public CharacterBehaviour()
  {
  }

  /// <summary>
  /// Components are looked up only here, so a character lacking them leaves the fields null for
  /// every later call.
  /// </summary>
  public void Init(GameObject character, CharacterStateController characterStateController, Camera mainCamera)
  {
    this.character = character;
    this.animationController = character.GetComponent<AnimationController>();
    this.materialBlendController = character.GetComponent<MaterialBlendController>();
    this.characterStateController = characterStateController;
    this.mainCamera = mainCamera;
  }


  /// <summary>
  /// Applies deltaRage only when the stored previous state is state1 and the new one is state2; the
  /// bool return lets SetState stop at the first match in its chain.
  /// </summary>
  public bool DoTransition(eGameState newState, eGameState state1, eGameState state2, float deltaRage)
  {
    if(state == state1 && newState == state2) {
      rage += deltaRage;
      return true;
    }

    return false;
  }

  public void SetState(eGameState newState) {
    // Queued actions belonged to the previous state, so they are dropped before the new one takes
    // effect.
    actions.Clear();

    // Only the first matching pair applies its delta: Hit to Hang adds 0.4, Throw to Stand
    // subtracts 0.05. Only JumpBack to Hang also adds a random 0 to 0.3 to the buffer.
    if(DoTransition(newState, eGameState.Throw, eGameState.Stand, -0.05f)) {
    } else if(DoTransition(newState, eGameState.SitIdle, eGameState.Hang, 0.2f)) {
    } else if(DoTransition(newState, eGameState.Hit, eGameState.SitIdle, -0.1f)) {
    } else if(DoTransition(newState, eGameState.Hit, eGameState.Hang, 0.4f)) {
    } else if(DoTransition(newState, eGameState.JumpBack, eGameState.Stand, -0.1f)) {
    } else if(DoTransition(newState, eGameState.JumpBack, eGameState.Hang, 0.2f)) {
      accumulatedRage += 0.3f * UnityEngine.Random.value;
    }

    // Entering Hang queues showCharacter1 = false after 0.2 s unless that look is already shown.
    if (newState == eGameState.Hang)
       ChangeCharacter(false, 0.2f);

    // Clamping after the delta means rage 0.02 followed by Throw to Stand ends at 0, not -0.03.
    rage = Mathf.Clamp(rage, 0.0f, 1.0f);
    // Stored last so DoTransition compares against the previous state.
    state = newState;
  }

  public void Update(GameInput input) {
    // While paused, rage is neither gathered nor are due actions run.
    if(Time.timeScale == 0.0f) {
      return;
    }

    AnimationDebugOutput.rage = rage * 100.0f;
    AnimationDebugOutput.accumulatedRage = accumulatedRage * 100.0f;

    // Rage is gathered and reactions chosen only with an empty queue, so one reaction plays out
    // before the next is picked.
    if(actions.Count == 0) {
      if(state == eGameState.Stand || state == eGameState.RunJump || state == eGameState.Throw) {
        if (TrackableEventHandler.hasTrackingObject) {
          // CalculateCameraPositionRage lies in [-1,1], so this changes the buffer by at most 0.01
          // per second; a close camera raises it, a far one lowers it.
          accumulatedRage += Time.deltaTime * CalculateCameraPositionRage() * 0.01f;
        }
      } else if(state == eGameState.SitIdle ||
                state == eGameState.Hang ||
                state == eGameState.Hit ||
                state == eGameState.JumpUp) {
        // When IsStableAcceleration(1.0f) holds the buffer falls by 0.05 per second, otherwise it
        // rises by 0.01 per second; IsShaking adds a further 0.2 per second.
        accumulatedRage += Time.deltaTime * (input.IsStableAcceleration(1.0f) ? -0.05f : 0.01f);
        if(input.IsShaking()) {
          accumulatedRage += Time.deltaTime * 0.2f;
        }
      } else if(state == eGameState.JumpBack ||
                state == eGameState.Fall ||
                state == eGameState.Punch) {
      } else {
        // An unlisted state adds nothing, but the thresholds below are still checked.
        Debug.LogError("Unknown state: " + state);
      }

      // A buffer between -0.1 and 0.1 triggers nothing. A reaction that leaves the buffer
      // unconsumed keeps it past the threshold, so the check fires again on the next frame with an
      // empty queue.
      float transitionToPositiveThreshold = -0.1f;
      float transitionToNegativeThreshold = 0.1f;
      if(accumulatedRage > transitionToNegativeThreshold) {
        TriggerNegativeAction(false);
      } else if(accumulatedRage < transitionToPositiveThreshold) {
        TriggerPositiveAction();
      }
    }

    // Runs on every unpaused frame, whether or not a reaction was chosen above.
    ProcessActions();
  }

  /// <summary>
  /// Measures from a point 2 units above the character. Within 7 units the value is positive, from
  /// 7 to 10 it is zero, and beyond 10 it falls to -1 at 30. The result is weighted from 0.2 to 1
  /// by how squarely the character faces the camera. Example: 3.5 units away and facing head-on
  /// gives 0.5 * 1 = 0.5.
  /// </summary>
  private float CalculateCameraPositionRage() {
    Vector3 characterDirection = character.transform.position + new Vector3(0.0f, 2.0f, 0.0f);
    Vector3 cameraDirection = mainCamera.transform.position - characterDirection;
    float cameraDistance = cameraDirection.magnitude;
    float tooSmallDistance = 7.0f;
    float tooBigDistance = 10.0f;
    float veryBigDistance = 30.0f;

    if(cameraDistance < tooSmallDistance) {
      // E.g. 3.5 units gives Lerp(1, 0, 0.5) = 0.5; at 0 units it is 1.
      cameraDistance = Mathf.Lerp(1, 0, cameraDistance / tooSmallDistance);
    } else if(cameraDistance > tooBigDistance) {
      // E.g. 20 units gives (20 - 10) / 20 = 0.5, so -0.5; Mathf.Lerp clamps t, so 30 or more
      // stays at -1.
      cameraDistance = Mathf.Lerp(0.0f, -1.0f, (cameraDistance - tooBigDistance) / (veryBigDistance - tooBigDistance));
    } else {
      cameraDistance = 0.0f;
    }
    cameraDistance = Mathf.Clamp(cameraDistance, -1.0f, 1.0f);

    // The dot of the character's forward with the reversed camera forward maps -1..1 to 0..1,
    // where 1 means facing the camera; this becomes a weight from 0.2 to 1.
    float angleRage = Vector3.Dot(character.transform.forward, -mainCamera.transform.forward) / 2.0f + 0.5f;
    angleRage = Mathf.Lerp(0.2f, 1.0f, angleRage);

    return cameraDistance * angleRage;
  }

  /// <summary>
  /// Runs and removes every action whose time has passed, in queue order.
  /// </summary>
  private void ProcessActions() {
    float currentTime = Time.time;

    // i advances only when an item stays, because RemoveAt shifts the next item into slot i.
    for(int i = 0; i < actions.Count;) {
      BehaviourAction action = (BehaviourAction)actions[i];

      if(action.time < currentTime) {
        actions.RemoveAt(i);

        switch(action.type) {
        case BehaviourAction.eType.Blink:
          materialBlendController.SetBlink();
          break;
        case BehaviourAction.eType.LookAtCamera:
          // lookIndex selects the animation by name, e.g. 2 gives StandLook2.
          characterStateController.ActivateLook("StandLook" + action.lookIndex);
          break;
        case BehaviourAction.eType.SetState:
          characterStateController.SetState(action.state);
          break;
        case BehaviourAction.eType.Play_CutThroat:
          animationController.PlayCutThroat();
          break;
        case BehaviourAction.eType.LookBack:
          characterStateController.LookAtTarget();
          break;
        case BehaviourAction.eType.ChangeCharacter:
          materialBlendController.SetCharacter(action.showCharacter1);
          break;
        default:
          Debug.LogError("Unknown action");
          break;
        }
      } else {
        ++i;
      }
    }
  }

  /// <summary>
  /// Picks an index with chance proportional to its weight, using a uniform value in [0,1].
  /// </summary>
  private int GetRandomIndex(float[] probabilities) {
    return GetIndex(probabilities, UnityEngine.Random.value);
  }

  /// <summary>
  /// Scales p by the total weight and returns the first index whose running sum exceeds it. With
  /// {1, 4, 4} and p = 0.5 the target is 4.5, the running sums are 1 then 5, so 1 is returned. If p
  /// reaches the total, the last index is returned; an empty array returns 0.
  /// </summary>
  private int GetIndex(float[] probabilities, float p)
  {
    float sum = 0.0f;
    int i;
    for(i = 0; i < probabilities.Length; ++i) {
      sum += probabilities[i];
    }

    p = p * sum;
    int result = 0;
    float curSum = 0;
    for(i = 0; i < probabilities.Length; ++i) {
      curSum += probabilities[i];
      result = i;
      if(p < curSum) {
        break;
      }
    }

    return result;
  }

  /// <summary>
  /// Weight slots are 0 look at camera, 1 Play_CutThroat, 2 throw and 3 run-jump.
  /// </summary>
  private void StandNegativeAction(float[] probabilities) {
    // Half the throw weight moves to run-jump and the other half is dropped; {5, 4, 3, 3} becomes
    // {5, 4, 0, 4.5}.
    if(!CanThrow()) {
      probabilities[3] += probabilities[2] / 2.0f;
      probabilities[2] = 0.0f;
    }

    int randomIndex = GetRandomIndex(probabilities);

    bool shouldConsumeAccumulatedRage = true;
    float actionDelay = 0.3f;

    bool characterChangeAnimated = false;
    // Run-jump always requests showCharacter1 = false, the gesture and the throw request it only
    // by chance, and the camera look never does.
    if (randomIndex == 3) characterChangeAnimated = (ChangeCharacter(false, actionDelay));
    else if (randomIndex != 0) characterChangeAnimated = (TryChangeCharacter(false, actionDelay));

    // A blink is queued only when no look change was queued.
    if (!characterChangeAnimated)
      actions.Add(new BehaviourAction(0.3f, BehaviourAction.eType.Blink));

    BehaviourAction action = new BehaviourAction();
    action.time = Time.time + actionDelay;

    switch(randomIndex) {
    case 0:
      action.type = BehaviourAction.eType.LookAtCamera;
      // Weights 1:4:4 give lookIndex 1, 2 or 3.
      action.lookIndex = GetRandomIndex(new float[] {1, 4, 4}) + 1;
      break;
    case 1:
      action.type = BehaviourAction.eType.Play_CutThroat;
      break;
    case 2:
      action.type = BehaviourAction.eType.SetState;
      action.state = eGameState.Throw;
      break;
    case 3:
      action.type = BehaviourAction.eType.SetState;
      action.state = eGameState.RunJump;
      // Run-jump leaves the buffer unconsumed.
      shouldConsumeAccumulatedRage = false;
      break;
    default:
      Debug.LogError("Uknown index: " + randomIndex);
      break;
    }

    if(shouldConsumeAccumulatedRage) {
      ConsumeAccumulatedRage();
    }

    actions.Add(action);
  }

  /// <summary>
  /// Queues the look change and the switch to Hit with no delay, then folds the buffer into rage.
  /// </summary>
  private void HitAction() {
    ChangeCharacter(false, 0.0f);
    actions.Add(new BehaviourAction(0.0f, eGameState.Hit));
    ConsumeAccumulatedRage();
  }

  /// <summary>
  /// Gives up if the look already matches. Negative changes succeed with chance 0.2 below rage 0.3,
  /// 0.5 up to 0.6 and 0.7 above; positive changes read the table reversed. Example: rage 0.1 gives
  /// index 0, so 0.2 for a negative change and 0.7 for a positive one.
  /// </summary>
  private bool TryChangeCharacter(bool positiveAction, float delay) {
    if (materialBlendController.GetShowCharacter1() == positiveAction) return false;

    int changesIndex = Math.Min((int)(rage / 0.3f), 2);
    if(positiveAction) {
      changesIndex = 2 - changesIndex;
    }

    float[] chanceForChange = new float[] { 0.2f, 0.5f, 0.7f };
    float chance = chanceForChange[changesIndex];

    return (UnityEngine.Random.value < chance) && ChangeCharacter(positiveAction, delay);
  }

  /// <summary>
  /// Returns false without queuing when the shown look already equals positiveAction; callers use
  /// the result to tell whether a visible change was queued.
  /// </summary>
  private bool ChangeCharacter(bool positiveAction, float delay) {
    if (materialBlendController.GetShowCharacter1() == positiveAction) return false;

    // change character
    var changeCharacterAction = new BehaviourAction(delay, BehaviourAction.eType.ChangeCharacter);
    changeCharacterAction.showCharacter1 = positiveAction;
    actions.Add(changeCharacterAction);
    return true;
  }

  /// <summary>
  /// Base rage is 0.1 to 0.5 from the animation score factor. In Stand, Throw and JumpBack it is
  /// multiplied by 3 at the head point, falling to 0.7 at 10 units or more, and by 0.7 to 1.5 for
  /// facing. Example: factor 0, 5 units, facing head-on gives 0.1 * 1.85 * 1.5 = 0.2775.
  /// </summary>
  private float CalculateShotRage()
  {
    float rage = Mathf.Lerp(0.1f, 0.5f, animationController.GetScoreFactor());

    if(state == eGameState.Stand || state == eGameState.Throw || state == eGameState.JumpBack) {
      Vector3 characterDirection = character.transform.position + new Vector3(0.0f, 2.0f, 0.0f);
      Vector3 cameraDirection = mainCamera.transform.position - characterDirection;
      float cameraDistance = cameraDirection.magnitude;
      float tooCloseDistance = 10.0f;
      rage *= Mathf.Lerp(3.0f, 0.7f, Mathf.Clamp(cameraDistance / tooCloseDistance, 0.0f, 1.0f));

      float angleRage = Vector3.Dot(character.transform.forward, -mainCamera.transform.forward) / 2.0f + 0.5f;
      angleRage = Mathf.Lerp(0.7f, 1.5f, angleRage);

      rage *= angleRage;
    }

    return rage;
  }

  /// <summary>
  /// True only when, measured from 2 units above the character, the camera looks back at the
  /// character within 45° horizontally, sits within 45° of its forward horizontally and 60° in 3D,
  /// and is more than 1.1 units away.
  /// </summary>
  private bool CanThrow()
  {
    Transform t = character.transform;
    Vector3 characterDir = t.forward;
    Vector3 cameraDirXZ = mainCamera.transform.forward;
    cameraDirXZ.y = 0.0f;
    float angleCameraDirAndCharacterDir = Vector3.Angle(characterDir, -cameraDirXZ);

    Vector3 charHeadPos = t.position + new Vector3(0.0f, 2.0f, 0.0f);
    Vector3 cameraOffset = mainCamera.transform.position - charHeadPos;
    float angleHorCamOffsetAndCharacterDir = Vector3.Angle(characterDir, new Vector3(cameraOffset.x, 0, cameraOffset.z));
    float angleCamOffsetAndCharacterDir = Vector3.Angle(characterDir, cameraOffset);

    return (angleCameraDirAndCharacterDir < 45.0f)
      && (angleHorCamOffsetAndCharacterDir < 45.0f)
      && (angleCamOffsetAndCharacterDir < 60.0f)
      && (cameraOffset.magnitude > 1.1f);
  }

  /// <summary>
  /// Unlike Update, a shot reacts even while actions are queued, and always through the negative
  /// branch.
  /// </summary>
  public void TakeShot() {
    accumulatedRage += CalculateShotRage();
    TriggerNegativeAction(true);
  }

  private void TriggerNegativeAction(bool takeShot) {
    if(state == eGameState.Stand) {
      // Without a tracked object nothing is queued and the buffer stays.
      if (TrackableEventHandler.hasTrackingObject) {
        // Rage buckets of 0.2, capped at row 3 from 0.6; higher rows shift weight from looking
        // toward throwing and run-jump.
        int standNegativeIndex = Math.Min((int)(rage / 0.2f), 3);
        float[] standNegativeOptionsProbabilities = null;
        switch(standNegativeIndex) {
        case 0:
          standNegativeOptionsProbabilities = new float[] { 7, 4, 2, 1};
          break;
        case 1:
          standNegativeOptionsProbabilities = new float[] { 5, 4, 3, 3};
          break;
        case 2:
          standNegativeOptionsProbabilities = new float[] { 2, 2, 5, 7};
          break;
        case 3:
          standNegativeOptionsProbabilities = new float[] { 1, 1, 6, 31};
          break;
        }
        StandNegativeAction(standNegativeOptionsProbabilities);
      }
    } else if(state == eGameState.SitIdle) {
        HitAction();
    } else if(state == eGameState.Hang) {
      // While hanging, only a shot causes a reaction; a buffer crossing the threshold on its own
      // is left untouched.
      if(takeShot) {
        BehaviourAction action = new BehaviourAction(0.2f, BehaviourAction.eType.LookAtCamera);
        action.lookIndex = Rand.RandInt(2) + 2;
        actions.Add(action);
        ConsumeAccumulatedRage();
      }
    } else if(state == eGameState.JumpBack) {
      // A jump back ends in a hit only when the animation controller reports it as on the camera.
      if(animationController.IsJumpBackOnCamera()) {
        HitAction();
      }
    }
  }

  /// <summary>
  /// In Stand the buffer is consumed only if a change back was queued. In SitIdle a change back is
  /// always attempted, and with a tracked object a weighted pick among doing nothing, jumping back
  /// and looking back follows, consuming the buffer in every case.
  /// </summary>
  private void TriggerPositiveAction() {
    if(state == eGameState.Stand) {
      if(TryChangeCharacter(true, 0.1f)) {
        ConsumeAccumulatedRage();
      }
    }

    if(state == eGameState.SitIdle) {
      TryChangeCharacter(true, 0.1f);
      if (TrackableEventHandler.hasTrackingObject) {
        // Buckets of 0.25: low rage favours looking back with 7 of 8 weight, while the top row
        // makes jumping back most likely at one half.
        int sitIdleIndex = Math.Min((int)(rage / 0.25f), 3);
        float[] sitPositiveProbabilities = null;
        switch(sitIdleIndex) {
        case 0:
          sitPositiveProbabilities = new float[] { 0, 1, 7 };
          break;
        case 1:
          sitPositiveProbabilities = new float[] { 0, 2, 4 };
          break;
        case 2:
          sitPositiveProbabilities = new float[] { 1, 2, 3 };
          break;
        case 3:
          sitPositiveProbabilities = new float[] { 1, 2, 1 };
          break;
        }
        sitIdleIndex = GetRandomIndex(sitPositiveProbabilities);
        if(sitIdleIndex != 0) {
          actions.Add((sitIdleIndex == 1) ? new BehaviourAction(0.2f, eGameState.JumpBack) : new BehaviourAction(0.2f, BehaviourAction.eType.LookBack));
        }
        ConsumeAccumulatedRage();
      }
    }
  }

  /// <summary>
  /// E.g. rage 0.9 with 0.3 pending becomes 1, and a negative buffer lowers rage toward 0.
  /// </summary>
  private void ConsumeAccumulatedRage() {
    rage = Mathf.Clamp(rage + accumulatedRage, 0.0f, 1.0f);
    accumulatedRage = 0.0f;
  }
}
