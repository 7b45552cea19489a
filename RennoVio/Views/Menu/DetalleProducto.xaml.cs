/*
 * Shows one product on a detail page; the model constructor binds the XAML to that product and
 * titles the page with its IngredienteActivo.
 */
using RennoVio.Models;
using Xamarin.Forms;

namespace RennoVio.Views.Menu
{
    public partial class DetalleProducto : ContentPage
    {
        public DetalleProducto()
        {
            InitializeComponent();
        }

        public DetalleProducto(ProductosModel produtosmodelo)
        {
            InitializeComponent();
            BindingContext = produtosmodelo;
            // A null model throws here when the title is read.
            Title = produtosmodelo.IngredienteActivo;
        }
        
    }
}
