/*
 * Four shadow corner styles; Squared is zero and so the default value.
 */
namespace SYDENOR
{
    public enum EShadowType { Squared, OneRound, HalfRound, Round }
}
