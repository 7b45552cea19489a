namespace RennoVio
{
	using System.Linq.Expressions;
	using Xamarin.Forms;
	using Xamarin.Forms.Internals;

	/// <summary>
	/// Class BorderlessPicker.
	/// Implements the <see cref="Xamarin.Forms.Picker" />
	/// </summary>
	/// <seealso cref="Xamarin.Forms.Picker" />
	public class BorderlessPicker : Picker
	{
		/// <summary>
		/// The line color property
		/// </summary>
		public static readonly BindableProperty LineColorProperty = BindableProperty.Create("LineColor", typeof(Color), typeof(BorderlessPicker), Color.Black);

		/// <summary>
		/// Gets or sets the color of the line.
		/// </summary>
		/// <value>The color of the line.</value>
		public Color LineColor
		{
			// Backed by LineColorProperty so it can be bound or styled; it reads Color.Black until
			// set.
			get { return (Color)GetValue(LineColorProperty); }
			set { SetValue(LineColorProperty, value); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BorderlessPicker"/> class.
		/// </summary>
		public BorderlessPicker()
		{
			// Every instance starts at 50; callers can still change HeightRequest after
			// construction.
			HeightRequest = 50;
		}
	}
}
