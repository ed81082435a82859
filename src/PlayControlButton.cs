/*
 * Shows one play-control button's look for a video player state. Initialize gives it a fixed grey
 * tint with only the play label visible. Setup hides all four labels, then tints the button's
 * Image and shows the one label that matches the given status.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 再生コントロールボタン
/// </summary>
public class PlayControlButton : MonoBehaviour
{
  [SerializeField]
  private GameObject play_;                       //!< 再生中ラベル

  [SerializeField]
  private GameObject pause_;                      //!< 一時停止中ラベル

  [SerializeField]
  private GameObject buffer_;                     //!< バッファリングラベル

  [SerializeField]
  private GameObject initialize_;                 //!< 初期化中ラベル

  [SerializeField]
  private GameObject disableFullscreenObject_;    //!< フルスクリーン禁止時にDisableになるアイコン

  /// <summary>
  /// Exposes the fullscreen-lock icon so the scene can toggle it directly, apart from Setup's label
  /// switching.
  /// </summary>
  public UnityEngine.GameObject DisableFullscreenObject
  {
    get { return disableFullscreenObject_; }
  }

  /// <summary>
  /// 初期化開始後の描画の構築
  /// </summary>
  public void Initialize()
  {
    // Needs an Image on the same GameObject; without one GetComponent yields null and the color
    // assignment fails.
    Image image = (Image)GetComponent<Image>();
    image.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);

    initialize_.SetActive(false);
    buffer_.SetActive(false);
    pause_.SetActive(false);
    play_.SetActive(true);
  }

  /// <summary>
  /// 描画した際のラベルボタン反映
  /// </summary>
  /// <param name="status">Status.</param>
  public void Setup(VideoPlayerPlugin.Status status)
  {
    Image image = (Image)GetComponent<Image>();

    // Clearing every label first means a status with no case below leaves none visible, and no two
    // labels ever show together.
    initialize_.SetActive(false);
    buffer_.SetActive(false);
    pause_.SetActive(false);
    play_.SetActive(false);

    switch (status)
    {
      case VideoPlayerPlugin.Status.INITIALIZE:
      case VideoPlayerPlugin.Status.NotReady:
        image.color = new Color(0.4f, 0.4f, 0.4f, 1.0f);
        initialize_.SetActive(true);
        break;
      case VideoPlayerPlugin.Status.BUFFER:
        image.color = new Color(0.6f, 0.6f, 0.6f, 1.0f);
        buffer_.SetActive(true);
        break;
      case VideoPlayerPlugin.Status.PLAY:
      case VideoPlayerPlugin.Status.Playing:
        // While playing, the label in pause_ is shown; stopped, ended, paused and ready states
        // show the label in play_ instead.
        image.color = new Color32(255, 187, 0, 255);
        pause_.SetActive(true);
        break;
      case VideoPlayerPlugin.Status.STOP:
      case VideoPlayerPlugin.Status.PLAY_END:
      case VideoPlayerPlugin.Status.Pause:
      case VideoPlayerPlugin.Status.Ready:
        image.color = new Color32(0, 230, 118, 255);
        play_.SetActive(true);
        break;
    }
  }
}
