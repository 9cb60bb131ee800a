/*
 * Lists eleven easing kinds: Linear, In and Out forms of bounce, cubic, sine and spring, and InOut
 * forms of cubic and sine only.
 */
namespace GarroVia.Core.Animations.Base
{
    public enum EasingType
    {
        BounceIn,
        BounceOut,
        CubicIn,
        CubicInOut,
        CubicOut,
        Linear,
        SinIn,
        SinInOut,
        SinOut,
        SpringIn,
        SpringOut
    }
}
