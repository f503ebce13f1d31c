/*
 * Shows a text entry with a list of matching suggestions under it. Each change of Text rebuilds
 * the list from ItemsSource, keeping items whose ToString() contains the text in any case, and
 * tapping one writes it into Text and hides the list. SuggestionsVisibilityChanged fires only when
 * the list switches between shown and hidden.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace ActionCenter.Controls
{
    public class SuggestionsVisibilityChangedEventArgs : EventArgs
    {
        public SuggestionsVisibilityChangedEventArgs(bool isVisible)
        {
            IsVisible = isVisible;
        }

        public bool IsVisible { get; }
    }

    public class AutoSuggestBox : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string),
            typeof(AutoSuggestBox), null, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((AutoSuggestBox)b).UpdateSuggestions());

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource),
            typeof(IEnumerable), typeof(AutoSuggestBox));

        private readonly Entry _entry;
        private readonly StackLayout _suggestions;
        private bool _isPicking;

        public event EventHandler<SuggestionsVisibilityChangedEventArgs> SuggestionsVisibilityChanged;

        public AutoSuggestBox()
        {
            _entry = new Entry();
            // The entry's Text is bound two-way to this control's Text, so typing sets Text, and
            // its propertyChanged callback rebuilds the list.
            _entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            _suggestions = new StackLayout { IsVisible = false };
            Content = new StackLayout { Children = { _entry, _suggestions } };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public string Placeholder
        {
            get { return _entry.Placeholder; }
            set { _entry.Placeholder = value; }
        }

        private void UpdateSuggestions()
        {
            _suggestions.Children.Clear();

            // While picking, with empty text or with no source, the list stays empty and so is
            // hidden. Example: Text "ar" with items "Park" and "Main" shows only "Park".
            if (!_isPicking && !string.IsNullOrEmpty(Text) && ItemsSource != null)
            {
                foreach (var suggestion in ItemsSource.Cast<object>().Select(o => o.ToString())
                    .Where(s => s.IndexOf(Text, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    var label = new Label { Text = suggestion };
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => Pick(suggestion);
                    label.GestureRecognizers.Add(tap);
                    _suggestions.Children.Add(label);
                }
            }

            var isVisible = _suggestions.Children.Count > 0;

            // Only a real change of visibility raises the event, so rebuilding a list that stays
            // shown is silent.
            if (_suggestions.IsVisible == isVisible)
                return;

            _suggestions.IsVisible = isVisible;
            SuggestionsVisibilityChanged?.Invoke(this, new SuggestionsVisibilityChangedEventArgs(isVisible));
        }

        private void Pick(string suggestion)
        {
            // The flag makes both rebuilds (the one set off by Text and the explicit one) clear
            // the list instead of matching the picked text again. The explicit call covers picking
            // a suggestion equal to the current Text, when no property change fires.
            _isPicking = true;
            Text = suggestion;
            UpdateSuggestions();
            _isPicking = false;
        }
    }
}
