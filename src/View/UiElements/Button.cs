// ToggleSetting names `View.UiElements.Button` in a using alias it never uses, and SettingsHandler
// imports View.UiElements next to UnityEngine.UI while using UnityEngine.UI's Button. A class named
// Button here would make every `Button` in SettingsHandler ambiguous, so Button is the (empty)
// namespace of the UI element helpers.
namespace View.UiElements.Button
{
}
