/*
 * A Blazor page at /register, open to anonymous users, that builds its markup by hand with
 * RenderTreeBuilder instead of Razor markup. BuildRenderTree wraps the form in AuthShell and adds
 * scoped styles. RenderForm hosts an EditForm over _model, whose content draws four text inputs,
 * two buttons and an optional error line. The primary button goes through SubmitAsync, while the
 * EditForm's valid submit calls OnSubmitAsync directly. Both paths share the _busy and _error
 * fields, which the next render shows; success reloads into /login, and mismatched passwords or a
 * failed registration set _error instead.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NopeMode.Components.Auth;
using NopeMode.Components.Ui;
using NopeMode.Services;

namespace NopeMode.Components.Pages
{
    [AllowAnonymous]
    [Route("/register")]
    public class Register : ComponentBase
    {
        [Inject] private AuthService Auth { get; set; } = default!;
        [Inject] private NavigationManager Nav { get; set; } = default!;

        /// <summary>
        /// Set only while RegisterAsync is pending; it disables both buttons, swaps the primary
        /// label, and makes SubmitAsync ignore repeat clicks.
        /// </summary>
        bool _busy;
        string? _error;

        /// <summary>
        /// These two fields sit outside RegisterModel, so the DataAnnotationsValidator never sees
        /// them; the confirm match is checked by hand in OnSubmitAsync.
        /// </summary>
        string _confirm = string.Empty;
        string _adminCode = string.Empty;
        RegisterModel _model = new();

        class RegisterModel
        {
            public string Email { get; set; } = string.Empty;
            public string Password { get; set; } = string.Empty;
        }

        /// <summary>
        /// Raw CSS handed to RazorStyle.Style as markup; the second value in each var() applies
        /// when the theme variable is undefined.
        /// </summary>
        private const string Styles =
            "\n        .register-view { }\n" +
            "        .register-view-actions { display: flex; gap: var(--spacing-s, 8px); flex-wrap: wrap; }\n" +
            "        .register-view-alert { margin-top: var(--spacing-s, 8px); padding: 10px; border: 1px solid #5a2a2a; background: #2a1b1b; color: #f88; border-radius: var(--radius-s, 6px); }\n    ";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "register-view");

            builder.OpenComponent<AuthShell>(2);
            builder.AddComponentParameter(3, "Title", "Create your account");
            // The method group becomes a RenderFragment, so AuthShell renders the whole form as
            // its child content.
            builder.AddAttribute(4, "ChildContent", (RenderFragment)RenderForm);
            builder.CloseComponent();

            builder.OpenComponent<RazorStyle.Style>(5);
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(b => b.AddMarkupContent(0, Styles)));
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void RenderForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            builder.AddComponentParameter(1, "Model", _model);
            builder.AddComponentParameter(2, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmitAsync));
            // The EditContext argument is ignored; every render of the form body comes from
            // RenderFormContent.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderFormContent));
            builder.CloseComponent();
        }

        private void RenderFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            // Inputs take odd sequence numbers and spacers take even ones; RenderTextInput opens a
            // region, so its inner sequences can restart at 0 without clashing.
            RenderTextInput(builder, 1, "Email", "email", _model.Email, v => _model.Email = v ?? string.Empty);
            builder.AddMarkupContent(2, "<div style=\"height:8px\"></div>");
            RenderTextInput(builder, 3, "Password", "password", _model.Password, v => _model.Password = v ?? string.Empty);
            builder.AddMarkupContent(4, "<div style=\"height:8px\"></div>");
            RenderTextInput(builder, 5, "Confirm password", "password", _confirm, v => _confirm = v ?? string.Empty);
            builder.AddMarkupContent(6, "<div style=\"height:8px\"></div>");
            RenderTextInput(builder, 7, "Admin code (required for edit mode)", "password", _adminCode, v => _adminCode = v ?? string.Empty);

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "register-view-actions");

            builder.OpenComponent<Button>(10);
            builder.AddComponentParameter(11, "Variant", "primary");
            builder.AddComponentParameter(12, "Disabled", _busy);
            // The click handler calls OnSubmitAsync itself rather than submitting the EditForm, so
            // the DataAnnotations pass does not run before it.
            builder.AddComponentParameter(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitAsync));
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(b => b.AddContent(0, _busy ? "Creating..." : "Create account")));
            builder.CloseComponent();

            builder.OpenComponent<Button>(15);
            builder.AddComponentParameter(16, "Disabled", _busy);
            builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToLogin));
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(b => b.AddContent(0, "Back to sign in")));
            builder.CloseComponent();

            builder.CloseElement();

            // Drawn only for a non-empty message; OnSubmitAsync clears _error at the start of each
            // attempt.
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "register-view-alert");
                builder.AddContent(21, _error);
                builder.CloseElement();
            }
        }

        private void RenderTextInput(RenderTreeBuilder builder, int sequence, string label, string type, string value, Action<string> valueChanged)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<TextInput>(0);
            builder.AddComponentParameter(1, "Label", label);
            builder.AddComponentParameter(2, "Type", type);
            builder.AddComponentParameter(3, "Value", value);
            // Creating the callback with this as receiver makes the page re-render after the
            // setter lambda stores the new value.
            builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private async Task SubmitAsync()
        {
            // Drops a click that arrives while a registration is already in flight.
            if (_busy) return;
            await OnSubmitAsync();
        }

        private async Task OnSubmitAsync()
        {
            // A mismatch such as "abc" against "abd" returns before _busy is set, so RegisterAsync
            // is never called.
            _error = null;
            if (_model.Password != _confirm)
            {
                _error = "Passwords do not match.";
                return;
            }

            _busy = true;
            try
            {
                // A false result shows a generic message; a thrown exception shows its own Message
                // instead.
                var ok = await Auth.RegisterAsync(_model.Email, _model.Password, _adminCode);
                if (ok)
                {
                    // forceLoad makes the browser load /login fresh rather than routing in place,
                    // unlike GoToLogin.
                    Nav.NavigateTo("/login", forceLoad: true);
                    return;
                }
                _error = "Registration failed.";
            }
            catch (Exception ex)
            {
                _error = ex.Message;
            }
            finally
            {
                // Runs on every outcome, so the buttons re-enable after a failure or an exception.
                _busy = false;
            }
        }

        private void GoToLogin()
        {
            // Plain client-side navigation with no reload.
            Nav.NavigateTo("/login");
        }
    }
}
