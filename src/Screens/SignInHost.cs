using System.Windows.Controls;
using Garvora.Auth;
using Garvora.Auth.Screens;
using Garvora.Auth.UI;
using Garvora.UI.Localization;

namespace PelneVex.Screens;

/// <summary>Staff sign-in flow hosted inside the courier window, reusing the shared auth screens.</summary>
public sealed class SignInHost : UserControl {
    public SignInHost(AuthServices auth, Func<Task> onSignedIn) {
        Flow = new SignInFlow(new AuthServicesSignInBackend(auth, "windows"), SignInOptions.Staff) {
            Language = GarvoraLanguage.Current,
        };
        Flow.SignedIn += async _ => await onSignedIn();
        Content = new SignInView(Flow, CourierWindow.AppTitle);
    }

    public SignInFlow Flow { get; }
}
