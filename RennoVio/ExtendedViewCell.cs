namespace RennoVio
{
	using Xamarin.Forms;

	/// <summary>
	/// Class ExtendedViewCell.
	/// Implements the <see cref="Xamarin.Forms.ViewCell" />
	/// </summary>
	/// <seealso cref="Xamarin.Forms.ViewCell" />
	public class ExtendedViewCell : ViewCell
	{
		/// <summary>
		/// The selected background color property
		/// </summary>
		public static readonly BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExtendedViewCell), Color.Default);

		/// <summary>
		/// Gets or sets the selected color of the background.
		/// </summary>
		/// <value>The color of the selected background.</value>
		public Color SelectedBackgroundColor
		{
			// Stored as a bindable property so it can be bound; it reads Color.Default until a
			// color is set.
			get { return (Color)GetValue(SelectedBackgroundColorProperty); }
			set { SetValue(SelectedBackgroundColorProperty, value); }
		}
	}
}
