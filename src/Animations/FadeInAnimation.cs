using System.Threading.Tasks;
using GarroVia.Core.Animations.Base;
using Xamarin.Forms;

namespace GarroVia.Core.Animations
{
    public enum FadeDirection { Up, Down }

    public class FadeInAnimation : AnimationBase
    {
        public FadeDirection Direction { get; set; }

        protected override Task BeginAnimation()
        {
            Target.Opacity = 0;
            Target.TranslationY = Direction == FadeDirection.Up ? 25 : -25;
            return Task.WhenAll(Target.FadeTo(1, Duration), Target.TranslateTo(0, 0, Duration));
        }
    }
}
