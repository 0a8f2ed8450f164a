// Stand-in for the maker's Garvora.Auth.UI (WPF): the staff sign-in screen over SignInFlow — email,
// password, sign-in button and the refusal shown in the flow's language.
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using Garvora.Auth.Screens;
using Garvora.UI.Controls;
using Garvora.UI.Localization;

namespace Garvora.Auth.UI;

public sealed class SignInView : UserControl
{
    readonly SignInFlow _flow;
    readonly TextBox _email = new() { MinHeight = 36, Margin = new(0, 2, 0, 10) };
    readonly PasswordBox _password = new() { MinHeight = 36, Margin = new(0, 2, 0, 10) };
    readonly Button _submit = new() { MinHeight = 44, IsDefault = true };
    readonly TextBlock _error = new() { Foreground = Brushes.Firebrick, TextWrapping = TextWrapping.Wrap, Margin = new(0, 10, 0, 0) };

    public SignInView(SignInFlow flow, string title)
    {
        _flow = flow;
        var heading = new TextBlock { Text = title, Margin = new(0, 0, 0, 16), HorizontalAlignment = HorizontalAlignment.Center };
        heading.SetResourceReference(StyleProperty, "Garvora.Text.Title");
        _email.Text = flow.Email;
        _submit.Content = T("Sign in", "Войти", "შესვლა");
        AutomationProperties.SetName(_email, T("Email", "Email", "ელფოსტა"));
        AutomationProperties.SetName(_password, T("Password", "Пароль", "პაროლი"));
        AutomationProperties.SetLiveSetting(_error, AutomationLiveSetting.Assertive);
        var panel = new StackPanel { Width = 340, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        panel.Children.Add(heading);
        panel.Children.Add(Label(T("Email", "Email", "ელფოსტა")));
        panel.Children.Add(_email.TestId("sign-in-email"));
        panel.Children.Add(Label(T("Password", "Пароль", "პაროლი")));
        panel.Children.Add(_password.TestId("sign-in-password"));
        panel.Children.Add(_submit.TestId("sign-in-submit"));
        panel.Children.Add(_error.TestId("sign-in-error"));
        Content = panel;

        _submit.Click += async (_, _) =>
        {
            _flow.Email = _email.Text;
            _flow.Password = _password.Password;
            await _flow.SubmitAsync();
        };
        _flow.Changed += _ => Dispatcher.Invoke(Show);
        Loaded += (_, _) => _email.Focus();
    }

    void Show()
    {
        _submit.IsEnabled = !_flow.Busy;
        _error.Text = _flow.Error switch
        {
            null => "",
            "invalid_credentials" => T("Wrong email or password.", "Неверный email или пароль.", "ელფოსტა ან პაროლი არასწორია."),
            "unreachable" => T("The server can't be reached. Check the connection and try again.",
                "Сервер недоступен. Проверьте подключение и повторите.", "სერვერი მიუწვდომელია. შეამოწმეთ კავშირი და სცადეთ თავიდან."),
            var code => T("Sign-in failed", "Войти не удалось", "შესვლა ვერ მოხერხდა") + " (" + code + ")",
        };
        if (_flow.Error is not null) _password.Clear();
    }

    string T(string en, string ru, string ka) =>
        (_flow.Language?.Code ?? GarvoraLanguage.Culture.TwoLetterISOLanguageName) switch
        {
            "ru" => ru,
            "ka" => ka,
            _ => en,
        };

    static TextBlock Label(string text)
    {
        var label = new TextBlock { Text = text };
        label.SetResourceReference(StyleProperty, "Garvora.Text.Caption");
        return label;
    }
}
