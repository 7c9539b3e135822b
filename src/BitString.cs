/// <summary>
/// Pairs an integer value with an integer length, with no checks linking the two.
/// </summary>
class BitString
{
    public int val;
    public int len;
}
