/*
 * Footer view with a bindable boolean safe-area flag that is false by default, and tap handlers
 * that open fixed social-media profile pages outside the app.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Calendar.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FooterView : ContentView
    {
        /// <summary>
        /// One-way by default, so a value bound from a parent flows into the view but changes set
        /// here are not pushed back to the source.
        /// </summary>
        public static readonly BindableProperty IsDeviceWithSafeAreaProperty = BindableProperty.Create(
            propertyName: nameof(IsDeviceWithSafeArea),
            returnType: typeof(bool),
            declaringType: typeof(FooterView),
            defaultValue: false,
            defaultBindingMode: BindingMode.OneWay);

        public bool IsDeviceWithSafeArea
        {
            get
            {
                return (bool)GetValue(IsDeviceWithSafeAreaProperty);
            }
            set
            {
                SetValue(IsDeviceWithSafeAreaProperty, value);
            }
        }
public FooterView()
{
InitializeComponent();
}


/// <summary>
/// Hands the fixed profile address to the Xamarin.Essentials Launcher, which opens it with the
/// platform's registered handler.
/// </summary>
void OnFacebookIconTapped(object sender, EventArgs e)
{
Launcher.OpenAsync(new Uri("https://www.facebook.com/rennelio/"));
}

void OnInstagramIconTapped(object sender, EventArgs e)
{
Launcher.OpenAsync(new Uri("https://www.instagram.com/dite_me_dite"));
}
}
}
