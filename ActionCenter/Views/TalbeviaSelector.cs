/*
 * Settings page that sets its title and a platform-dependent grid background, and loads data
 * through TalbeviaSelectorViewModel each time it appears, only when IsTalbeviaUser is true. It
 * also changes which fields show while a suggestion list is open. When the portfolio or property
 * suggestions open, only that field's visibility flag stays true, and the other fields, including
 * developer options, are hidden. When the suggestions close, all four flags return to true.
 */
using System;
using ActionCenter.Controls;
using ActionCenter.ViewModels;
using TALBEVIA.ActionCenter.Entities.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ActionCenter.Views
{
    public partial class TalbeviaSelector : BaseContentPage
    {
        public TalbeviaSelector()
        {
            InitializeComponent();
            Title = " Settings ";

            // Only iOS and Android set a background; other platforms keep the grid's default.
            switch (Device.OS)
            {
                case TargetPlatform.iOS:
                    MainGrid.BackgroundColor = Color.White;
                    break;
                case TargetPlatform.Android:
                    MainGrid.BackgroundColor = TALBEVIAColors.MainLogoBlue;
                    break;
            }

            
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            var bindingContext = BindingContext as TalbeviaSelectorViewModel;
            if (bindingContext == null) return;

            // Data loads on every appearance, not only the first, and only for a user with
            // IsTalbeviaUser set.
            if (bindingContext.IsTalbeviaUser)
            {
                await bindingContext.LoadData();
            }
        }

        private void Portfolios_OnSuggestionsVisibilityChanged(object sender, SuggestionsVisibilityChangedEventArgs e)
        {
            var context = BindingContext as TalbeviaSelectorViewModel;
            if (context == null) return;

            if (!e.IsVisible)
            {
                //Turn back on
                context.ShouldPortfolioBeVisible = true;
                context.ShouldPropertyBeVisible = true;
                context.ShouldUserNameBeVisible = true;
                context.ShouldShowDevOptions = true;
            }
            else
            {
                //Turn off others
                context.ShouldPortfolioBeVisible = true;
                // The portfolio flag is true in both branches, so this handler never hides the
                // portfolio field.
                context.ShouldPropertyBeVisible = false;
                context.ShouldUserNameBeVisible = false;
                context.ShouldShowDevOptions = false;
            }

        }

        private void Properties_OnSuggestionsVisibilityChanged(object sender, SuggestionsVisibilityChangedEventArgs e)
        {
            var context = BindingContext as TalbeviaSelectorViewModel;
            if (context == null) return;

            if (!e.IsVisible)
            {
                //Turn back on
                context.ShouldPortfolioBeVisible = true;
                context.ShouldPropertyBeVisible = true;
                context.ShouldUserNameBeVisible = true;
                context.ShouldShowDevOptions = true;
            }
            else
            {
                //Turn off others
                context.ShouldPortfolioBeVisible = false;
                // Here the property field is the one kept visible while its suggestions show.
                context.ShouldPropertyBeVisible = true;
                context.ShouldUserNameBeVisible = false;
                context.ShouldShowDevOptions = false;
            }
        }

        private async void SwitchCell_OnOnChanged ( object sender , ToggledEventArgs e )
        {
        }
    }
}
