using UnityEngine;

/// <summary>
/// One seven-segment LED digit. segments holds the objects of segments a to g.
/// </summary>
public class LEDNumberView : MonoBehaviour
{
    // The segments that each digit lights, one bit a segment: a is 0x40, g is 0x01.
    private static readonly int[] DigitSegments = { 0x7E, 0x30, 0x6D, 0x79, 0x33, 0x5B, 0x5F, 0x70, 0x7F, 0x7B };

    public GameObject[] segments;

    public void SetNumber(int number)
    {
        for (int i = 0; i < segments.Length; i++)
        {
            segments[i].SetActive((DigitSegments[number] & (0x40 >> i)) != 0);
        }
    }
}
