/*
 * Plain holder for three string properties: Cid, Pose and Emotion.
 */
namespace BranoTo {
  public class EndMotion {
    public string Cid { get; set; }
    public string Pose { get; set; }
    public string Emotion { get; set; }

  }
}
