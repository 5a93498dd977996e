/*
 * Three binding directions; TwoWay is zero and so the default value.
 */
namespace SYDENOR
{
    public enum EBindType { TwoWay, OneWay, OneWayToSource }
}
