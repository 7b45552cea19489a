namespace RennoVio
{
	using System;
	using Xamarin.Forms;

	/// <summary>
	/// Class SplashView.
	/// Implements the <see cref="Xamarin.Forms.ContentPage" />
	/// </summary>
	/// <seealso cref="Xamarin.Forms.ContentPage" />
	public class SplashView : ContentPage
	{
		/// <summary>
		/// The splash
		/// </summary>
		private Image splash;

		/// <summary>
		/// Initializes a new instance of the <see cref="SplashView"/> class.
		/// </summary>
		public SplashView()
		{
			NavigationPage.SetHasNavigationBar(this, false);

			var layout = new AbsoluteLayout();
			this.splash = new Image
			{
				Source = "LOGO.png",
				WidthRequest = 170,
				HeightRequest = 170
			};

			AbsoluteLayout.SetLayoutFlags(this.splash, AbsoluteLayoutFlags.PositionProportional);
			// The 0.5, 0.5 position is proportional, so the logo is centred; its size stays
			// absolute.
			AbsoluteLayout.SetLayoutBounds(this.splash, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

			layout.Children.Add(this.splash);


			BackgroundColor = Color.White;
			Content = layout;
		}

		/// <summary>
		/// When overridden, allows application developers to customize behavior immediately prior to the <see cref="T:Xamarin.Forms.Page" /> becoming visible.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// The scale is already 1, so this first step is a 2-second pause; the whole sequence
			// takes 2000+1500+1200 = 4700 ms before navigating.
			await this.splash.ScaleTo(1, 2000);
			await this.splash.ScaleTo(0.9, 1500, Easing.SinIn);
			await this.splash.ScaleTo(1.4, 1200, Easing.SinIn);
			var isLoggedIn = false;

			// A missing or null key counts as logged out; any non-bool value stored here would
			// throw on the cast.
			if (Application.Current.Properties.ContainsKey("IsLoggedIn") && Application.Current.Properties["IsLoggedIn"] != null)
			{
				isLoggedIn = (bool)Application.Current.Properties["IsLoggedIn"];
			}
			else
			{
				isLoggedIn = false;
			}

			if (isLoggedIn == true)
			{
				// Replacing MainPage discards the splash page, so it cannot be navigated back to.
				Application.Current.MainPage = this.Page(new Views.MenuPG());
			}
			else
			{
				Application.Current.MainPage = this.Page(new LoginPage());
			}
		}

		/// <summary>
		/// Pages the specified page.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <returns>Page.</returns>
		private Page Page(Page page)
		{
			Color barBackgroundColor;
			Color barTextColor;
			// Only Android gets the green bar.
			switch (Device.RuntimePlatform)
			{
				case Device.Android:
					barBackgroundColor = Color.FromHex("#71b830");
					barTextColor = Color.White;
					break;

				case Device.iOS:
					barBackgroundColor = Color.White;
					barTextColor = Color.Black;
					break;

				default:
					barBackgroundColor = Color.White;
					barTextColor = Color.Black;
					break;
			}

			return new NavigationPage(page)
			{
				BarBackgroundColor = barBackgroundColor,
				BarTextColor = barTextColor
			};
		}
	}
}
