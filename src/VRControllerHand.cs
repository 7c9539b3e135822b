/// <summary>
/// Controller hand with explicit values: Right is 0 and Left is 1.
/// </summary>
public enum VRControllerHand
{
    Right = 0,
    Left = 1
}
