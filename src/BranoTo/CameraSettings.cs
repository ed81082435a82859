/*
 * Keeps a dictionary of named camera placements and eases a camera transform between them. Each
 * placement is defined relative to a shared focus target, and a separate default pose is used
 * whenever the camera name is null or empty. InitCamera must run before any other call, because it
 * fills the defaults and the dictionary. SetFocus moves to a named placement around a new target
 * and eases the background's local x at the same time; its finish event records the current
 * camera, target and distance offset. MoveCamera eases a named camera to an explicit pose and
 * writes that pose back as its placement. SetPosition and Reset change only stored values, though
 * Reset also snaps the transform to the fixed default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Shand;
using Util.Extension;

namespace BranoTo {
  public class CameraSettings {
    /// <summary>
    /// A placement relative to the target: the camera sits at target + TargetOffset, backed off
    /// along the reverse forward of EulerAngle by Distance plus the current distance offset.
    /// BackgroundOffset is the background's local x that SetFocus eases toward.
    /// </summary>
    public struct Position {
      public float Distance;
      public Vector3 EulerAngle;
      public int BackgroundOffset;
      public Vector3 TargetOffset;
    }

    /// <summary>
    /// Entries are struct copies, so any edit must be written back into the dictionary to persist.
    /// </summary>
    Dictionary<string, Position> cameraPositionDic = new Dictionary<string, Position>();
    /// <summary>
    /// State committed by the last finished SetFocus; a null or empty currentCamera means the
    /// default pose is in use.
    /// </summary>
    string currentCamera;
    Position currentPosition;
    float currentDistanceOffset;
    Vector3 currentTarget;

    /// <summary>
    /// Mutable default pose; the fixed copies below keep the InitCamera values so that Reset can
    /// restore them.
    /// </summary>
    Vector3 defaultPosition;
    Quaternion defaultRotation;
    float defaultDistance;

    Vector3 fixedDefaultPosition;
    Quaternion fixedDefaultRotation;
    float fixedDefaultDistance;

    /// <summary>
    /// The point defaultDistance ahead of defaultPosition along the default forward. For example,
    /// position (0,1,-10) with identity rotation and distance 10 gives (0,1,0).
    /// </summary>
    Vector3 DefaultTarget {
      get {
        return defaultPosition + (defaultRotation * Vector3.forward).normalized * defaultDistance;
      }
    }

    public void InitCamera(Vector3 defaultPosition, Quaternion defaultRotation, float defaultDistance, Dictionary<string, Position> positionDic) {
      this.defaultPosition = defaultPosition;
      this.fixedDefaultPosition = defaultPosition;
      this.defaultRotation = defaultRotation;
      this.fixedDefaultRotation = defaultRotation;
      this.defaultDistance = defaultDistance;
      this.fixedDefaultDistance = defaultDistance;

      // Copies the entries, so later edits leave the caller's dictionary untouched.
      cameraPositionDic = new Dictionary<string, Position>(positionDic);
      // The focus target starts at the default target until the first SetFocus finishes.
      currentTarget = DefaultTarget;
    }

    /// <summary>
    /// カメラ調整設定リセット
    /// </summary>
    public void Reset(Dictionary<string, Position> positionDic, Transform cameraTransform) {
      // Merges rather than replaces: keys in positionDic are overwritten or added, and other keys
      // keep their adjusted values.
      foreach (var position in positionDic) {
        cameraPositionDic[position.Key] = position.Value;
      }

      defaultPosition = fixedDefaultPosition;
      defaultRotation = fixedDefaultRotation;
      defaultDistance = fixedDefaultDistance;

      // Snaps the transform with no easing and leaves currentCamera, currentTarget and
      // currentPosition as they were.
      cameraTransform.position = defaultPosition;
      cameraTransform.rotation = defaultRotation;
    }

    /// <summary>
    /// カメラ位置設定
    /// </summary>
    public void SetPosition(string camera, float distance, Vector3 offset, Vector3 angle, Transform cameraTransform) {

      if (string.IsNullOrEmpty(camera)) {
        // Right-multiplying composes the angle in the camera's local frame; distance and offset
        // are added to the default pose.
        defaultRotation *= Quaternion.Euler(angle);
        defaultDistance += distance;
        defaultPosition += offset;
        currentTarget = DefaultTarget;
      }
      else {
        // Adds the deltas to the stored placement only. currentPosition and the transform are not
        // updated, so a change to the current camera shows after its next SetFocus.
        var pos = cameraPositionDic.CheckedAt(camera);
        pos.Distance = pos.Distance + distance;
        pos.TargetOffset = pos.TargetOffset + offset;
        pos.EulerAngle = pos.EulerAngle + angle;

        cameraPositionDic[camera] = pos;
      }
    }

    /// <summary>
    /// カメラ位置移動（nullで基幹ポジションに）
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="targetCameraPosition"></param>
    /// <param name="targetCameraRotation"></param>
    /// <param name="pattern"></param>
    /// <param name="seconds"></param>
    /// <param name="cameraTransform"></param>
    /// <param name="finishAction"></param>
    /// <returns></returns>
    public Easing MoveCamera(string camera, Vector3 targetCameraPosition, Vector3 targetCameraRotation, EasingPattern pattern, float seconds, Transform cameraTransform, Action finishAction) {
      // ターゲットを軸にした現在のカメラの位置設定
      Func<Vector3> getCurrentCameraPosition = () => {
        // Uses currentPosition when this camera is the current one, since it holds the values
        // captured by the last focus. For example, Euler (0,0,0), Distance 5, zero offsets and
        // target at the origin give (0,0,-5).
        var pos = currentCamera == camera ? currentPosition : cameraPositionDic.CheckedAt(camera);
        return currentTarget + pos.TargetOffset + (Quaternion.Euler(pos.EulerAngle) * Vector3.forward * -1).normalized * (pos.Distance + currentDistanceOffset);
      };

      var startCamera = string.IsNullOrEmpty(camera) ? defaultPosition : getCurrentCameraPosition();
      var endCamera = targetCameraPosition;

      // The start target is the point the camera currently looks at: the default target, or
      // currentTarget plus the placement's offset.
      var startTarget = string.IsNullOrEmpty(camera)
        ? DefaultTarget
        : currentCamera == camera
          ? currentTarget + currentPosition.TargetOffset
          : currentTarget + cameraPositionDic.CheckedAt(camera).TargetOffset;
      // The end target lies along the requested rotation at the same camera-to-target distance as
      // the start, so the move keeps its orbit radius. For an empty name, DefaultTarget is read
      // now, before the defaults change.
      var endTarget = string.IsNullOrEmpty(camera)
        ? DefaultTarget
        : targetCameraPosition + (Quaternion.Euler(targetCameraRotation) * Vector3.forward).normalized * (startCamera - startTarget).magnitude;

      var easing = new Easing();
      easing.SetOnUpdate((t) => {
        // Checked on every update, so the transform is moved only while this camera is current;
        // otherwise the move just updates stored values at the end.
        if (currentCamera == camera) {
          Vector3 cameraPosition;
          Quaternion cameraRotation;
          Interpolate(t, startTarget, endTarget, startCamera, endCamera, out cameraPosition, out cameraRotation);

          cameraTransform.position = cameraPosition;
          cameraTransform.rotation = cameraRotation;
        }
      });
      easing.SetFinishEvent(() => {
        if (string.IsNullOrEmpty(camera)) {
          // defaultDistance is not changed, so DefaultTarget afterwards lies the old distance
          // ahead of the new pose.
          defaultPosition = targetCameraPosition;
          defaultRotation = Quaternion.Euler(targetCameraRotation);
          if (currentCamera == camera) {
            currentTarget = DefaultTarget;
          }
        }
        else {
          var currentCameraPosition = cameraPositionDic.CheckedAt(camera);
          // Subtracts currentDistanceOffset and makes TargetOffset relative to currentTarget, so
          // the placement formula reproduces endCamera and endTarget exactly.
          currentCameraPosition.Distance = (endCamera - endTarget).magnitude - currentDistanceOffset;
          currentCameraPosition.EulerAngle = Quaternion.LookRotation(endTarget - endCamera).eulerAngles;
          currentCameraPosition.TargetOffset = endTarget - currentTarget;

          cameraPositionDic[camera] = currentCameraPosition;

          if (currentCamera == camera) {
            currentPosition = currentCameraPosition;
          }
        }
        finishAction();
      });
      easing.Start(pattern, seconds);

      return easing;
    }

    /// <summary>
    /// カメラフォーカス移動（nullでデフォルトポジションに）
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="distanceOffset"></param>
    /// <param name="target"></param>
    /// <param name="pattern"></param>
    /// <param name="seconds"></param>
    /// <param name="cameraTransform"></param>
    /// <param name="finishAction"></param>
    /// <returns></returns>
    public Easing SetFocus(string camera, float distanceOffset, Vector3 target, EasingPattern pattern, float seconds, Transform cameraTransform, Transform backgroundTransform, Action finishAction) {
      // 現在位置でのカメラ位置設定
      Func<Position> getCameraPosition = () => {
        // If the lookup throws, it logs and falls back to the dictionary's first entry;
        // ElementAt(0) then needs at least one entry.
        Position pos;
        try {
          pos = cameraPositionDic.CheckedAt(camera);
        }
        catch {
          Debuglogger.LogError("SetFocus カメラ:" + camera + " が未定儀です");
          pos = cameraPositionDic.ElementAt(0).Value;
        }
        return pos;
      };

      // ターゲットを軸にした現在のカメラの位置設定
      Func<Vector3> getCurrentCameraPosition = () => {
        var pos = currentPosition;
        return currentTarget + pos.TargetOffset + (Quaternion.Euler(pos.EulerAngle) * Vector3.forward * -1).normalized * (pos.Distance + currentDistanceOffset);
      };

      // ターゲットを軸にした移動先カメラの位置設定
      Func<Vector3> getEndCameraPosition = () => {
        var pos = getCameraPosition();
        return target + pos.TargetOffset + (Quaternion.Euler(pos.EulerAngle) * Vector3.forward * -1).normalized * (pos.Distance + distanceOffset);
      };

      // The start pose comes from the previous focus (currentCamera), and the end pose comes from
      // the requested camera around the new target.
      var startCamera = string.IsNullOrEmpty(currentCamera) ? defaultPosition : getCurrentCameraPosition();
      var endCamera = string.IsNullOrEmpty(camera) ? defaultPosition : getEndCameraPosition();

      var startTarget = string.IsNullOrEmpty(currentCamera) ? DefaultTarget : currentTarget + currentPosition.TargetOffset;
      var endTarget = string.IsNullOrEmpty(camera) ? DefaultTarget : target + getCameraPosition().TargetOffset;

      // The background eases from its present local x to the placement's BackgroundOffset, or to 0
      // for the default pose.
      var startBackground = backgroundTransform.localPosition.x;
      var endBackground = string.IsNullOrEmpty(camera) ? 0 : getCameraPosition().BackgroundOffset;

      var easing = new Easing();
      easing.SetOnUpdate((t) => {
        Vector3 cameraPosition;
        Quaternion cameraRotation;
        Interpolate(t, startTarget, endTarget, startCamera, endCamera, out cameraPosition, out cameraRotation);

        cameraTransform.position = cameraPosition;
        cameraTransform.rotation = cameraRotation;

        // Truncated to an int at each step. For example, start 0, end 100 and t 0.555 give 55.
        var backgroundPosX = (int)(startBackground + (endBackground - startBackground) * t);
        var background = backgroundTransform.localPosition;
        background.x = backgroundPosX;
        backgroundTransform.localPosition = background;
      });
      easing.SetFinishEvent(() => {
        // State is committed only on finish, so calls made mid-ease still see the previous camera
        // and target. currentTarget takes the new target even for the default pose, while
        // currentPosition is kept in that case.
        currentTarget = target;
        currentDistanceOffset = distanceOffset;
        currentCamera = camera;
        if (!string.IsNullOrEmpty(camera)) {
          currentPosition = getCameraPosition();
        }
        finishAction();
      });
      easing.Start(pattern, seconds);

      return easing;
    }

    /// <summary>
    /// カメラ位置の補間
    /// </summary>
    /// <param name="t"></param>
    /// <param name="startTarget"></param>
    /// <param name="endTarget"></param>
    /// <param name="startCamera"></param>
    /// <param name="endCamera"></param>
    /// <param name="cameraPosition"></param>
    /// <param name="cameraRotation"></param>
    private static void Interpolate(float t, Vector3 startTarget, Vector3 endTarget, Vector3 startCamera, Vector3 endCamera, out Vector3 cameraPosition, out Quaternion cameraRotation) {
      // Blends as an orbit instead of a straight line: the target point and its distance are
      // lerped, and the viewing direction is slerped.
      var startTargetMagnitude = (startCamera - startTarget).magnitude;
      var endTargetMagnitude = (endCamera - endTarget).magnitude;

      var startTargetRotate = Quaternion.LookRotation(startTarget - startCamera);
      var endTargetRotate = Quaternion.LookRotation(endTarget - endCamera);

      var targetPos = startTarget + (endTarget - startTarget) * t;
      var targetDis = startTargetMagnitude + (endTargetMagnitude - startTargetMagnitude) * t;
      var targetRot = Quaternion.Slerp(startTargetRotate, endTargetRotate, t);
      // At t 0 this rebuilds startCamera and at t 1 endCamera, because the camera is placed back
      // along the blended direction from the blended target.
      var targetCameraVec = targetRot * Vector3.forward * -1;

      cameraPosition = targetPos + (targetCameraVec).normalized * targetDis;
      // The rotation is recomputed to look at the blended target, so the camera stays aimed at it
      // throughout.
      cameraRotation = Quaternion.LookRotation(targetPos - cameraPosition);
    }
  }
}
