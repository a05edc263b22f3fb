/*
 * Shows a Xamarin.Forms page that lists accepted or signed contracts as timeline rows for a
 * selected year, optionally narrowed by the search bar text. Bind chooses the source contracts and
 * BindContratti rebuilds Items from them: it filters, sorts, colours each row by service code,
 * attaches visits, dims expired rows and merges rows with the same name. A rebuild runs when the
 * page appears, when the search text changes, when Anno is set, when LoadItemsCommand runs and
 * when a "CompletedContratto" message arrives.
 */
using MelleZo.Models;
using MelleZo.Models.Documenti;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MelleZo.Views.GARVEVEX
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ResourcePage : ContentPage
	{
	
		public ObservableCollection<TimeLineContract> Items { get; set; }
		public Command LoadItemsCommand { get; set; }
		public Rectangle Retto { get; set; } 
		
		/// <summary>
		/// Every set calls Bind, even when the value is unchanged, so assigning the year always
		/// rebuilds the list.
		/// </summary>
		public int Anno {
			get => _anno;
			set
			{
				_anno = value;
				OnPropertyChanged(nameof(Anno));
				Bind();
			}
		}
		private int _anno = 2020;




		public ResourcePage()
		{
			InitializeComponent();

			Items = new ObservableCollection<TimeLineContract>();


			// A list from this message replaces the source contracts and skips the search filter
			// that Bind applies.
			MessagingCenter.Subscribe<List<MelleZo.Models.Documenti.Contratto>>(this, "CompletedContratto", (lista) =>
			{
				this.BindContratti(lista);
			});


			LoadItemsCommand = new Command(() => Bind());


			// This is the fraction of the year already passed. For example, day 73 gives about
			// 0.2, so the marker sits at about 0.21 with width 0.002 and full height.
			var a = DateTime.Today.DayOfYear/365.25;
			Retto = new Rectangle(a + 0.01, 0, 0.002, 1);
			// This is set after Items exists and after InitializeComponent, because the setter
			// rebuilds Items and reads the search bar.
			Anno = DateTime.Today.Year;
      BindingContext = this;
		}


		async void ToolbarItem_Clicked(object sender, EventArgs e)
		{
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			Bind();
		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
		{
			var timeLine = args.SelectedItem as TimeLineContract;
			if (timeLine == null)
				return;

			await Navigation.PushAsync(new TimelinePage(timeLine));

			// Manually deselect item.
			ItemsListView.SelectedItem = null;
		}


		private void Bind()
		{
			if (String.IsNullOrEmpty(searchbar1.Text))
				BindContratti(AppManager.Contratti.Items.ToList());
			else
			{
				string filtro = searchbar1.Text.ToLower();
				// The match ignores case because both sides are lowered, and clients with a null
				// name never match.
				BindContratti(AppManager.Contratti.Items.Where(o => o.Cliente.Nome?.ToLower().Contains(filtro) ?? false).ToList());
			}
			
		}

		private void BindContratti(List<MelleZo.Models.Documenti.Contratto> lista)
		{
			Command loadItemsCommand = new Command(async () =>
			{

				  
					IsBusy = true;

					Items.Clear();

					// Only contracts whose expiry year is at least Anno are kept, with the newest
					// start date first. With Anno 2024, a contract that expired in 2023 is
					// skipped.
					foreach (var o in lista.Where(o => (o.Stato == Stato.Accettato || o.Stato == Stato.Firmato) && o.DataScadenza.Year >= Anno).OrderByDescending(o => o.Data).ToList())
					{
						var time_line = new TimeLineContract()
						{
							ContractId = o.Id,
							ContractName = o.SegnalatoDa != null ? o.Cliente.Nome + " (" + o.SegnalatoDa.Nome + ")" : o.Cliente.Nome,
							Init = o.Data,
							Expires = o.DataScadenza
						};
						if (o.Sede != null)
							time_line.ContractName += " sede: " + o.Sede.Nome;


						// The first matching code in this order wins, so a contract with both "04"
						// and "07" is red.
						if (o.Servizi.FirstOrDefault(o => o.Codice == "04") != null)
							time_line.ColoreRiga = Color.Red;
						else if (o.Servizi.FirstOrDefault(o => o.Codice == "07") != null)
							time_line.ColoreRiga = Color.Orange;
						else if (o.Servizi.FirstOrDefault(o => o.Codice == "115") != null)
							time_line.ColoreRiga = Color.Yellow;
						else if (o.Servizi.FirstOrDefault(o => o.Codice == "10") != null)
							time_line.ColoreRiga = Color.Green;
						else
							time_line.ColoreRiga = Color.Blue;


						time_line.Visite = new ObservableCollection<TimelineVisit>(AppManager.Timeline.Items.Where(o => o.ContractId == time_line.ContractId));
						// This call runs after Visite is filled.
						time_line.HoldOn(_anno);
						// Expired rows keep their colour but drop to 0.4 alpha.
						if (time_line.Expires < DateTime.Today)
							time_line.ColoreRiga = Color.FromRgba(time_line.ColoreRiga.R, time_line.ColoreRiga.G, time_line.ColoreRiga.B, 0.4);
						Items.Add(time_line);
					}

					// Rows are grouped by the full display name. Only the first two rows of a
					// group merge: the newer row takes the older row's marker, colour and visits.
					// A third duplicate would remain in the list.
					var gruppi = Items.GroupBy(o => o.ContractName);
					foreach (var it in gruppi)
						if (it.Count() > 1)
						{
							var dd = it.ToList();
							dd[0].RettoScaduto = dd[1].Retto;
							dd[0].ColoreRigaScaduta = dd[1].ColoreRiga;
							foreach (var visita in dd[1].Visite)
								dd[0].Visite.Add(visita);
							Items.Remove(dd[1]);
						}
					await Task.CompletedTask;
					IsBusy = false;
					
			});


			loadItemsCommand.Execute(null);
		}
		private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
		{
			Bind();
		}


		async void Visit_Clicked0(object sender, EventArgs e)
		{
			var btn = sender as Button;
			// The button's BindingContext is its row. Each handler opens the visit at a fixed
			// index in that row's Visite.
			var timeLine = (btn.BindingContext as TimeLineContract);
			if (timeLine == null)
				return;
			await Navigation.PushAsync(new NewTimelinePage(timeLine.Visite[0]));
		}
		async void Visit_Clicked1(object sender, EventArgs e)
		{
			var btn = sender as Button;
			var timeLine = (btn.BindingContext as TimeLineContract);
			if (timeLine == null)
				return;
			await Navigation.PushAsync(new NewTimelinePage(timeLine.Visite[1]));
		}
		async void Visit_Clicked2(object sender, EventArgs e)
		{
			var btn = sender as Button;
			var timeLine = (btn.BindingContext as TimeLineContract);
			if (timeLine == null)
				return;
			await Navigation.PushAsync(new NewTimelinePage(timeLine.Visite[2]));
		}
		async void Visit_Clicked3(object sender, EventArgs e)
		{
			var btn = sender as Button;
			var timeLine = (btn.BindingContext as TimeLineContract);
			if (timeLine == null)
				return;
			await Navigation.PushAsync(new NewTimelinePage(timeLine.Visite[3]));
		}
	}
}
