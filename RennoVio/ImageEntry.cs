namespace RennoVio
{
	using Xamarin.Forms;

	/// <summary>
	/// Class ImageEntry.
	/// Implements the <see cref="Xamarin.Forms.Entry" />
	/// </summary>
	/// <seealso cref="Xamarin.Forms.Entry" />
	public class ImageEntry : Entry
	{
		/// <summary>
		/// The line color property
		/// </summary>
		public static readonly BindableProperty LineColorProperty = BindableProperty.Create("LineColor", typeof(Color), typeof(ImageEntry), Color.Black);

		/// <summary>
		/// Gets or sets the color of the line.
		/// </summary>
		/// <value>The color of the line.</value>
		public Color LineColor
		{
			get { return (Color)GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}
	}
}
