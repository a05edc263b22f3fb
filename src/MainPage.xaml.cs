/*
 * Builds the app's tab shell only after the configured server answers, and otherwise shows a
 * server status page modally. The constructor subscribes to "Error" messages, which are logged and
 * then shown in an alert, and then starts the server check. On success, the main thread
 * reinitializes AppManager and builds eight tabs, wrapped for iOS. It adds them in a fixed order
 * and keeps the page title in step with the selected tab.
 */
using MelleZo.Util;
using MelleZo.Views;
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace MelleZo
{
	public class MainPage : TabbedPage
	{
		public MainPage()
		{
			// Any sender that publishes an Exception under "Error" reaches this handler, which
			// logs the exception before showing its message.
			MessagingCenter.Subscribe<Exception>(this, "Error", async (error) =>
			{
				AppManager.Logger.Log(LogLevel.Error, error);
				await DisplayAlert("Errore!", error.Message, "OK");
			});
			CheckServer();
		}

		/// <summary>
		/// The method returns to the constructor at its first await, so the tabs appear later.
		/// </summary>
		public async void CheckServer()
		{
			string ip = AppManager.IP_Server;

			// A missing or empty address opens the status page without any network probe.
			if (String.IsNullOrEmpty(ip))
				await Navigation.PushModalAsync(new ServerStatusPage(), true);
			else
			{
				// Probes port 8046 with a 1000 ms timeout.
				bool check = await CrossConnectivity.Current.IsRemoteReachable(ip, 8046, 1000);
				if (!check)
					await Navigation.PushModalAsync(new ServerStatusPage(), true);
				else
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						AppManager.Init(reset: true);

						#region Platform Specific
						Page page1, page2, page3, page4, page5, page6, page7;
						Page page8 = null;
						switch (Device.RuntimePlatform)
						{
							// Because default shares this branch, every platform except iOS gets
							// unwrapped pages.
							default:
							case Device.Android:
							case Device.UWP:
								page1 = new AnagraficaPage();
								page2 = new ArriviPage();
								page8 = new AboutPage();
								page4 = new ImpostazioniPage();
								page3 = new DocIngressoPage();
								page5 = new PesatePage();
								page6 = new MagazzinoTabbedPage();
								page7 = new DocUscitaPage();
								break;

							case Device.iOS:
								page1 = new NavigationCleanupPage(new AnagraficaPage());
								page4 = new NavigationCleanupPage(new ImpostazioniPage());
								page8 = new NavigationCleanupPage(new AboutPage());
								page2 = new NavigationCleanupPage(new ArriviPage());
								page3 = new NavigationCleanupPage(new DocIngressoPage());
								page6 = new NavigationCleanupPage(new MagazzinoTabbedPage());
								page5 = new NavigationCleanupPage(new PesatePage());
								page7 = new NavigationCleanupPage(new DocUscitaPage());

								page2.Icon = "tab_feed.png";
								page1.Icon = "tab_feed.png";
								page4.Icon = "tab_feed.png";
								page8.Icon = "tab_about.png";
								break;
						}
						#endregion

						// Clearing first means a repeated call rebuilds the tabs instead of
						// appending duplicates.
						Children.Clear();
						// Tab order differs from the variable numbering: page6 comes fourth, page4
						// seventh and page8 last.
						Children.Add(page1);
						Children.Add(page2);
						Children.Add(page3);
						Children.Add(page6);
						Children.Add(page5);
						Children.Add(page7);
						Children.Add(page4);
						Children.Add(page8);

						Title = Children[0].Title;
						this.AddCommonToolbar();
						CurrentPage = page1;
					});
				}
			}
		}

		protected override void OnCurrentPageChanged()
		{
			base.OnCurrentPageChanged();

			Title = (CurrentPage != null ? CurrentPage.Title : string.Empty);
		}
	}
}
