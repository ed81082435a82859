/*
 * Plain holder for a single settable JumpTag string.
 */
namespace BranoTo {
  public class SwitchScenarioInfo {
    public string JumpTag { get; set; }
  }
}
