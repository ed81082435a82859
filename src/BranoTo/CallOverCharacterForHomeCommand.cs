/*
 * Runs a three-stage call-over for one character: a 0.1 second turn toward the destination, a
 * linear run to it, and a 0.5 second turn to the destination's configured facing, followed by
 * onEnd. Each stage is an Easing whose finish event creates the next stage. All three stages
 * advance only while Update is called every frame. The animation command stops accepting commands
 * during the run, and acceptance resumes when the run ends.
 */
using Shand;
using UnityEngine;
using Util.Extension;

namespace BranoTo {

  public class CallOverCharacterForHomeCommand {

    /// <summary>
    /// Each field is non-null only while its stage runs; the finish handlers null it so that Update
    /// stops advancing it.
    /// </summary>
    private Easing startRotateAnimation;
    private Easing moveAnimation;
    private Easing endRotateAnimation;

    public CallOverCharacterForHomeCommand() {
    }

    public void Update() {
      if (this.startRotateAnimation != null) {
        this.startRotateAnimation.Update(Time.deltaTime);
      }
      if (this.moveAnimation != null) {
        this.moveAnimation.Update(Time.deltaTime);
      }
      if (this.endRotateAnimation != null) {
        this.endRotateAnimation.Update(Time.deltaTime);
      }
    }

    public void Act(string cid, string targetPositionName, System.Collections.Generic.Dictionary<string, CharModelInfo> castDic, PositionCommand positionCommand, CharacterAnimationCommand characterAnimationCommand, System.Action onEnd) {
      var sourcePosition = positionCommand.GetCharacterPosition(cid, castDic); // 初期位置
      var targetPosition = positionCommand.GetPosition(targetPositionName); // 目的地

      // 目的地-開始位置：移動方向ベクトル
      var directionVector = targetPosition - sourcePosition;

      // 目的地までの距離を求める
      var distance = directionVector.magnitude;

      // 走る速さから目的地までに必要な時間を求める
      float moveDurationSec = distance * 10 / Constants.Instance.CallOverRunSpeed;

      // 走る
      characterAnimationCommand.Act(castDic, cid, "走る", string.Empty);

      // Blocks further animation commands so the run pose holds until StartAcceptCommand in
      // StartMove's finish handler.
      characterAnimationCommand.StopAcceptCommand();

      // 開始前回転値取得
      var sourceRotate = positionCommand.GetCharacterRotateQuaternion(cid, castDic);

      // 終了時回転値取得
      var targetRotate = Quaternion.LookRotation(directionVector);

      // 開始前向きから終了向きに切り替えを行うアニメーションを再生しておく
      this.startRotateAnimation = new Easing();

      startRotateAnimation.Start(EasingPattern.Linear, 0.1f, 0, 1);
      startRotateAnimation.SetOnUpdate((t) =>
      {
        // t goes from 0 to 1 over 0.1 s, turning the character from its current facing to face
        // along the travel direction.
        var q = Quaternion.Lerp(sourceRotate, targetRotate, t);
        positionCommand.SetCharacterRotation(cid, q.eulerAngles, castDic);
      });
      startRotateAnimation.SetFinishEvent(() =>
      {
        this.startRotateAnimation = null;
        // The run takes distance * 10 / CallOverRunSpeed seconds, computed before the turn starts;
        // for example, 5 units at speed 25 gives 2 seconds.
        this.StartMove(
          cid,
          sourcePosition,
          targetPosition,
          targetPositionName,
          targetRotate,
          moveDurationSec,
          castDic,
          positionCommand,
          characterAnimationCommand,
          onEnd
        );
      });
    }

    /// <summary>
    /// sourceRotate here is the run-facing rotation reached by the first turn, and it becomes the
    /// start of the final turn.
    /// </summary>
    private void StartMove(string cid, Vector3 sourcePosition, Vector3 targetPosition, string targetPositionName, Quaternion sourceRotate, float moveDurationSec, System.Collections.Generic.Dictionary<string, CharModelInfo> castDic, PositionCommand positionCommand, CharacterAnimationCommand characterAnimationCommand, System.Action onEnd) {

      this.moveAnimation = new Easing();
      this.moveAnimation.SetOnUpdate(rate => {
        var p = Vector3.Lerp(sourcePosition, targetPosition, rate);
        positionCommand.SetCharacterPosition(cid, p, castDic);
      });
      this.moveAnimation.SetFinishEvent(() => {
        // The new position name is recorded only once the run completes, so queries during the run
        // still report the old position.
        castDic.CheckedAt(cid).positionName = targetPositionName;
 
        this.moveAnimation = null;

        characterAnimationCommand.StartAcceptCommand();
        characterAnimationCommand.Act(castDic, cid, "通常", "通常");

        // 終わりは終了位置の回転アニメーションを再生する
        var rotate = positionCommand.GetRotateQuaternion(targetPositionName);
        this.StartEndRotate(
          cid,
          sourceRotate,
          rotate,
          castDic,
          positionCommand,
          characterAnimationCommand,
          onEnd
        );
      });

      this.moveAnimation.Start(EasingPattern.Linear, moveDurationSec, 0.0f, 1.0f);
    }

    private void StartEndRotate(string cid, Quaternion sourceRotate, Quaternion targetRotate, System.Collections.Generic.Dictionary<string, CharModelInfo> castDic, PositionCommand positionCommand, CharacterAnimationCommand characterAnimationCommand, System.Action onEnd) {
      // 終了時に目的地の向きに切り替えるアニメーションを再生しておく
      this.endRotateAnimation = new Easing();
      this.endRotateAnimation.SetOnUpdate(rate => {
        var q = Quaternion.Lerp(sourceRotate, targetRotate, rate);
        positionCommand.SetCharacterRotation(cid, q.eulerAngles, castDic);
      });
      this.endRotateAnimation.SetFinishEvent(() => {
        this.endRotateAnimation = null;

        // onEnd runs from inside the last Easing's finish event, after that field has been
        // cleared.
        onEnd();
      });

      // 0.5秒掛けてアニメーションする
      this.endRotateAnimation.Start(EasingPattern.Linear, 0.5f, 0.0f, 1.0f);
    }

    /// <summary>
    /// Calls neither onEnd nor StartAcceptCommand; it only drops the stages so that Update stops
    /// advancing them.
    /// </summary>
    public void Reset() {
      this.startRotateAnimation = null;
      this.moveAnimation = null;
      this.endRotateAnimation = null;
    }
  }
}
