/*
 * A page that collects greenhouses in an in-memory list and then saves them all in one call.
 * Handle_Clicked validates the form and appends a new Invernadero to listainvernaderos,
 * VerInvernaderos_Tapped shows that list, and Handle_Clicked_1 serializes it, syncs with the
 * producer's Id and posts it with idgrower and idproductor. OnAppearing reloads the grower and the
 * product catalogue from Application.Current.Properties. The shared click flag makes the three
 * handlers ignore taps while one of them is awaiting, and every path resets it except a successful
 * save, which closes the page.
 */
using RennoVio.Models;
using Newtonsoft.Json;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoVio.Views.Menu
{
   public partial class AgregarInvernadero : ContentPage
   {
      /// <summary>
      /// Every constructor reads this from the "Productor" property, and only its Id is used, for
      /// the sync before saving.
      /// </summary>
      Productor productor = new Productor();
      GrowerCli growerCli = new GrowerCli();
      /// <summary>
      /// Loaded in OnAppearing; the picker shows these names in the same order, and GetIdProducto
      /// maps a chosen name back to its Id.
      /// </summary>
      List<ProductosInvernaderoModel> listaproductos = new List<ProductosInvernaderoModel>();
      /// <summary>
      /// Pending greenhouses exist only here until saved; OnAppearing does not clear them, so they
      /// are kept when the page reappears.
      /// </summary>
      List<Invernadero> listainvernaderos = new List<Invernadero>();
      GrowerAbejorros agricultor = new GrowerAbejorros();
      private MediaFile _mediaFile;
      string bandera = "";
      string nombreimagen = "";
      /// <summary>
      /// Sent with the save request; only the third constructor sets them, so after the other two
      /// they stay at zero.
      /// </summary>
      long idgrower;
      long idproductor;
      bool click;

      //Constructor para agregar invernadero desde el menu
      public AgregarInvernadero()
      {
         InitializeComponent();
         productor = Productor.FromJson(Xamarin.Forms.Application.Current.Properties["Productor"].ToString());
      }

      //Constructor para agregar invernadero después de registrarse
      public AgregarInvernadero(GrowerCli growerCli, MediaFile _mediaFile, string bandera, string nombreimagen)
      {
         InitializeComponent();
         this.growerCli = growerCli;
         productor = Productor.FromJson(Xamarin.Forms.Application.Current.Properties["Productor"].ToString());
         NavigationPage.SetHasNavigationBar(this, false);
         this._mediaFile = _mediaFile;
         this.bandera = bandera;
         this.nombreimagen = nombreimagen;
      }

      //Constructor para agregar invernadero desde productos
      public AgregarInvernadero(long idgrower, long idproductor, string bandera)
      {
         InitializeComponent();
         productor = Productor.FromJson(Xamarin.Forms.Application.Current.Properties["Productor"].ToString());
         NavigationPage.SetHasNavigationBar(this, false);
         this.idgrower = idgrower;
         this.idproductor = idproductor;
         this.bandera = bandera;
      }

      protected override void OnAppearing()
      {
         base.OnAppearing();
         // Each appearance starts with the handlers unlocked.
         click = false;
         // Reloaded on every appearance so the duplicate-name check sees greenhouses saved
         // elsewhere (the stored GROWER is a stale copy, so its entry in GROWERS is used); requires
         // the GROWER, GROWERS and Catalogo properties to exist, otherwise the indexer throws.
         agricultor = JsonConvert.DeserializeObject<GrowerAbejorros>(Application.Current.Properties["GROWER"].ToString());
         agricultor = JsonConvert.DeserializeObject<List<GrowerAbejorros>>(Application.Current.Properties["GROWERS"].ToString()).Find(X => X.Id == agricultor.Id);
         descripciontb.Text = "";
         metrostb.Text = "";
         listaproductos = JsonConvert.DeserializeObject<List<ProductosInvernaderoModel>>(Application.Current.Properties["Catalogo"].ToString());
         pickerproductos.ItemsSource = ProductsList(listaproductos);
         // Handle_Clicked reads SelectedItem, so it depends on a product being selected here.
         pickerproductos.SelectedIndex = 0;
      }

      //Metodo para llenar el picker con los nombres de productos
      List<string> ProductsList(List<ProductosInvernaderoModel> productos)
      {
         // The output keeps the catalogue order, so picker index i names productos[i].
         List<string> list = new List<string>();

         foreach(ProductosInvernaderoModel model in productos)
         {
            list.Add(model.Nombre);
         }

         return list;
      }

      //Agregar invernadero a la lista interna
      async void Handle_Clicked(object sender, System.EventArgs e)
      {
         if(!click)
         {
            click = !click;
            // Only empty or null text is rejected; a description of spaces passes.
            if (descripciontb.Text != "" && descripciontb.Text!=null && metrostb.Text != "" && metrostb.Text != null)
            {
               string producto = pickerproductos.SelectedItem.ToString();
               int index, index2;

               // The name is compared case-insensitively against the grower's saved greenhouses
               // (index) and the pending ones (index2), so "Norte" and "norte" clash; a grower
               // with no list counts as no match.
               index = agricultor.Invernaderos != null ? agricultor.Invernaderos.FindIndex(obj => obj.Descripcion.ToLower() == descripciontb.Text.ToLower()) : -1;
               index2 = listainvernaderos.FindIndex(obj => obj.Descripcion.ToLower() == descripciontb.Text.ToLower());

               if (index == -1)
               {
                  if (index2 == -1)
                  {
                     // Equal dates are rejected too, so an end date on the same day as the start
                     // fails.
                     if(dateinicio.Date >= datefin.Date)
                     {
                           await DisplayAlert("Fecha inválida", "La fecha de inicio no puede ser mayor o igual que la fecha final.", "Aceptar");
                           click = !click;
                        return;

                     }
                     double metros;
                     // Any text double.TryParse accepts passes, including zero; text like "abc" is
                     // rejected and the flag is released so the user can retry.
                     if (!double.TryParse(metrostb.Text, out metros))
                     {
                        await DisplayAlert("Advertencia", "Los metros cuadrados deben ser un número.", "Aceptar");
                        click = !click;
                        return;
                     }
                     Invernadero invernadero = new Invernadero();
                     // Id and Id_Grower stay zero here; the grower is passed separately as
                     // idgrower when the list is saved.
                     invernadero.Id = 0;
                     invernadero.Descripcion = descripciontb.Text;
                     invernadero.Metros = metros;
                     invernadero.Id_Grower = 0;
                     // Gets 0 when the chosen name is not in the catalogue.
                     invernadero.Id_Prod = GetIdProducto(listaproductos, producto);
                     invernadero.FechaAlta = DateTime.Now;
                     invernadero.Producto = producto;
                     invernadero.Polinizaciones = null;
                     invernadero.FechaInicio = dateinicio.Date;
                     invernadero.FechaFin = datefin.Date;

                     listainvernaderos.Add(invernadero);

                     listInvLbl.Text = "Ver Invernaderos Agregados (" + listainvernaderos.Count + ")";
                     listInvLbl.TextColor = Color.FromHex("#008aff");

                     // Text fields and the picker are reset for the next entry, while both dates
                     // keep their values.
                     descripciontb.Text = "";
                     metrostb.Text = "";
                     pickerproductos.SelectedIndex = 0;
                  }
                  else
                  {
                     await DisplayAlert("Aviso", "El nombre del invernadero ya existe.", "Aceptar");
                  }
                  // Reached after both the add and the pending-name duplicate branch, releasing
                  // the flag in either case.
                  click = !click;
               }
               else
               {
                  await DisplayAlert("Aviso", "El nombre del invernadero ya existe.", "Aceptar");
                  click = !click;
               }
            }
            else
            {
               await DisplayAlert("Advertencia", "No puedes dejar ningún campo vacío.", "Aceptar");
               click = !click;
            }
         }
         
      }

      //Agregar invernadero para el producto
      async void Handle_Clicked_1(object sender, System.EventArgs e)
      {
         if(!click)
         {
            click = !click;
            // The whole pending list goes out as one JSON array in a single request.
            string jsoninvernadero = JsonConvert.SerializeObject(listainvernaderos);

            if (listainvernaderos.Count == 0)
            {
               await DisplayAlert("Advertencia", "Se debe insertar por lo menos un invernadero.", "Aceptar");
               click = !click;
            }

            else
            {
               bool agregado = false;

               // The loading dialog stays up until both awaited calls finish, and the sync always
               // runs before the insert.
               using (Acr.UserDialogs.UserDialogs.Instance.Loading("Guardando"))
               {
                  await Conexion.SincronizarIntroducciones(productor.Id);
                  agregado = await Conexion.AgregarInvernaderoMetodo(jsoninvernadero, idgrower, idproductor, false);
               }

               if (agregado == true)
               {
                  await DisplayAlert("Aviso", "El invernadero se insertó con éxito.", "Aceptar");
                  // On success the flag stays set, so no further tap is handled while the page
                  // closes.
                  await Navigation.PopModalAsync();
               }

               else
               {
                  await DisplayAlert("Advertencia", "Ha ocurrido un error, intentalo más tarde.", "Aceptar");
                  // After a failure the pending list is kept, so the user can retry the same save.
                  click = !click;
               }
            }
         }
      }

      //Obtener el id del producto seleccionado
      public long GetIdProducto(List<ProductosInvernaderoModel> listaproductitos, string productoseleccionado)
      {
         // Linear search returning the first entry whose Nombre matches exactly, or 0 when none
         // does.
         for(int i = 0; i < listaproductitos.Count; i++)
         {
            if(listaproductitos[i].Nombre == productoseleccionado)
            {
               return listaproductitos[i].Id;
            }
         }

         return 0;
      }

      async void Handle_Tapped(object sender, System.EventArgs e)
      {
         // Closes the page without saving the pending list.
         await Navigation.PopModalAsync();
      }

      void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
      {
         ((ListView)sender).SelectedItem = null;
      }

      async void VerInvernaderos_Tapped(object sender, System.EventArgs e)
      {
         if(!click)
         {
            click = !click;
            if (listainvernaderos.Count > 0)
            {
               // The list object itself is passed, so changes made to it on that page are seen
               // here.
               await Navigation.PushModalAsync(new InvernaderosAgregadosPG(listainvernaderos));
               click = !click;
            }

            else
            {
               // The flag is released after the notice so the button works again.
               await DisplayAlert("Aviso", "Aún no haz insertado invernaderos.", "Aceptar");
               click = !click;
            }
         }
      }
   }

}
