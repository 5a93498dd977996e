/*
 * Aspect ratios with Default at zero, then seven named ratio members.
 */
namespace SYDENOR.MediaConversion.Options
{
    public enum VideoAspectRatio { Default, R3_2, R4_3, R5_3, R5_4, R16_9, R16_10, R17_9 }
}
