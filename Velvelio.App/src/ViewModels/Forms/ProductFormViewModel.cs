/*
 * Edits a product's name, supplier and optional stock count. Initialize loads every supplier for
 * the selection list, and Load copies a stored product in. Fill writes the form back, storing a
 * stock count only when stock tracking is switched on.
 */
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.Database.Eloquent;
using System.Collections.Generic;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;

namespace Velvelio.App.ViewModels.Forms
{
	public class ProductFormViewModel : BaseFormViewModel<Product>, INavigationPage
	{
		protected override void Initialize()
		{
			SuppliersList = Model<Supplier>.All();
		}

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public int Stock
		{
			get => stock;
			set => SetProperty(ref stock, value, true);
		}

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Organismo")]
		public Supplier Supplier
		{
			get => selectedSupplier;
			set => SetProperty(ref selectedSupplier, value, true);
		}

		public IEnumerable<Supplier> SuppliersList
		{
			get => suppliersList;
			protected set => SetProperty(ref suppliersList, value);
		}

		public ProductFormViewModel(INavigationService navigationService) : base(navigationService) { }

		/// <summary>
		/// WithStock and WithoutStock both read and write the single withStock field, so they
		/// always hold opposite values. Setting WithoutStock to true stores false.
		/// </summary>
		public bool WithStock
		{
			get => withStock;
			set => SetProperty(ref withStock, value);
		}

		public bool WithoutStock
		{
			get => !withStock;
			set => SetProperty(ref withStock, !value);
		}

		protected override void Fill(Product model)
		{
			model.Name = Name.Trim();
			model.SupplierId = Supplier.Id;
			// When tracking is off, the count is discarded. For example, WithStock false with
			// Stock 5 saves null.
			model.Stock = WithStock ? Stock : null;
		}

		protected override void Load(Product model)
		{
			Name = model.Name;
			// A null stored stock turns tracking off and shows 0 in the count field.
			WithStock = model.Stock is not null;
			Supplier = model.Supplier!;
			Stock = model.Stock ?? 0;
		}

		private int stock;
		private bool withStock;
		private string name = string.Empty;
		private Supplier? selectedSupplier;
		private IEnumerable<Supplier> suppliersList = new List<Supplier>();
	}
}
