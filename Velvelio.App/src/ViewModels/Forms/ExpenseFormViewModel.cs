/*
 * Edits an expense's name, code and notes. It also lists the non-admin users, each with a
 * permission row on the expense's account. The user list and the permission rows are built on
 * first read and then cached, so repeated binding does not query again. Load and Fill move the
 * three text fields between the model and the form. CreateModel and UpdateModel pass the same
 * values to the expense's own factory and update methods.
 */
using Humanizer;
using Velvelio.App.Models;
using Velvelio.App.Navigation;
using Velvelio.App.Services;
using Velvelio.App.ViewModels.Config;
using Velvelio.App.ViewModels.Entities;
using Velvelio.Database.Eloquent;
using System;
using System.Collections.Generic;
using System.Linq;
using FontAwesome.Sharp;
using System.ComponentModel.DataAnnotations;
using IconChar = FontAwesome.Sharp.IconChar;
using CommunityToolkit.Mvvm.Input;

namespace Velvelio.App.ViewModels.Forms
{
	public class ExpenseFormViewModel : BaseFormViewModel<Expense>
	{
		private IEnumerable<User>? users;
		private IEnumerable<UserAccountPermissionsViewModel>? userPermissions;

		private string name = string.Empty;
		private string code = string.Empty;
		private string notes = string.Empty;

		private void ViewUsers(INavigationService navigation)
		{
			navigation.Navigate<ConfigUsersViewModel>();
		}

		public ExpenseFormViewModel(INavigationService navigationService) : base(navigationService)
		{
			CreateUserCommand = new RelayCommand(() => ViewUsers(navigationService));
		}

		/// <summary>
		/// Queries users whose Role is not Admin. The ??= operator keeps the first result for the
		/// lifetime of this view model.
		/// </summary>
		public IEnumerable<User> Users => users ??= Model<User>.Select()
			.WhereNot("Role", UserRole.Admin)
			.Get();

		public IEnumerable<PermissionLevelViewModel> PermissionLevels => PermissionLevelViewModel.Options;

		public IEnumerable<string> PermissionLevelNames => PermissionLevelViewModel.Options.Select(option => option.Name);

		/// <summary>
		/// ToList materialises the rows. Without it, each read would project new row objects, and
		/// any changes made on earlier ones would not carry over.
		/// </summary>
		public IEnumerable<UserAccountPermissionsViewModel> UserPermissions => userPermissions ??=
			Users.Select(user => new UserAccountPermissionsViewModel(user, model.Account)).ToList();

		public IRelayCommand CreateUserCommand { get; }

		/// <summary>
		/// True when the query above returned at least one non-admin user.
		/// </summary>
		public bool AreAnyCashier => Users.Any();

		[Required(ErrorMessage = "El campo {0} es requerido")]
		[Display(Name = "Nombre")]
		public string Name
		{
			get => name;
			set => SetProperty(ref name, value, true);
		}

		[Display(Name = "Código")]
		public string Code
		{
			get => code;
			set => SetProperty(ref code, value, true);
		}

		[Display(Name = "Notas")]
		public string Notes
		{
			get => notes;
			set => SetProperty(ref notes, value, true);
		}

		public AccountType AccountType { get; protected set; }

		protected override void Fill(Expense model)
		{
			model.Name = Name.Trim();
			model.Code = Code.TrimToNull();
			model.Notes = Notes.TrimToNull();
		}

		protected override void Load(Expense model)
		{
			Name = model.Name;
			Code = model.Code ?? "";
			Notes = model.Notes ?? "";
		}

		protected override Expense CreateModel() => Expense.CreateNewModel(Name, Code, Notes);

		protected override void UpdateModel(Expense model) => model.UpdateModel(Name, Code, Notes);
	}
}
