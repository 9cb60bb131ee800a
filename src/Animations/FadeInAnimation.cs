using System.Threading.Tasks;
using GarroVia.Core.Animations.Base;
using Xamarin.Forms;

namespace GarroVia.Core.Animations
{
    public enum FadeDirection { Up }

    /// <summary>
    /// Fades the target in while it rises 25 into place (Up, the one direction the views use).
    /// </summary>
    public class FadeInAnimation : AnimationBase
    {
        public FadeDirection Direction { get; set; }

        protected override Task BeginAnimation()
        {
            Target.Opacity = 0;
            Target.TranslationY = 25;
            return Task.WhenAll(Target.FadeTo(1, Duration), Target.TranslateTo(0, 0, Duration));
        }
    }
}
