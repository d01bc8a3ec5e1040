/*
 * Moves value toward target at speed units per second, stopping exactly on target so finished can
 * compare with ==, and smoothValue eases a 0–1 value with SmoothStep. Being a struct, it only
 * advances when Update is called on the stored field, not on a copy.
 */
using UnityEngine;

internal struct Blend {
    private float value_;
    private float target_;
    private float speed_;

    public Blend(float speed, float value) {
        value_ = value;
        target_ = value;
        speed_ = speed;
    }

    public float target {
        get {
            return target_;
        }
        set {
            target_ = value;
        }
    }

    public float speed {
        get {
            return speed_;
        }
        set {
            speed_ = value;
            if (speed_ <= 0f) {
                Debug.LogError("Speed (" + speed_ + ") must be positive");
                return;
            }
        }
    }

    public float value {
        get {
            return value_;
        }
        set {
            value_ = value;
        }
    }

    public float smoothValue {
        get {
            return Mathf.SmoothStep(0f, 1f, value_);
        }
    }

    public bool finished {
        get {
            return (value_ == target_);
        }
    }

    /// <summary>
    /// Example: value 0, target 1, speed 0.4 and deltaTime 0.5 give 0.2, and once a step would pass
    /// the target it snaps to it.
    /// </summary>
    public void Update(float deltaTime) {
        if (value_ < target_) {
            value_ += speed_ * deltaTime;
            if (value_ > target_) {
                value_ = target_;
                return;
            }
            return;
        }
        if (value_ > target_) {
            value_ -= speed_ * deltaTime;
            if (value_ < target_) {
                value_ = target_;
                return;
            }
            return;
        }
        
    }

    public void Update() {
        Update(Time.deltaTime);
    }
}
