// Stand-in for the Rg.Plugins.Popup package (not served here): the animation a popup page
// declares in XAML. It only records the values; the headless screen does not animate.
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom,
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>What PopupPage.Animation holds.</summary>
    public interface IPopupAnimation
    {
    }

    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }

        // Xamarin.Forms.Easing carries its own TypeConverter, so XAML names like "CubicIn" convert.
        public Easing EasingIn { get; set; }
    }
}
