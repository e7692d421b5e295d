/*
 * Makes a tappable view that fades to 25% opacity when disabled and back to full when enabled, and
 * flashes that fade before raising OnTapped.
 */
using System;
using Xamarin.Forms;

namespace SharedCode.Views
{
	public class ButtonBase : ContentView
	{
		public event EventHandler OnTapped; 


		/// <summary>
		/// Declared with new, so the fade runs only when this is set through a ButtonBase-typed
		/// reference.
		/// </summary>
		public new bool IsEnabled
		{
			get
			{
				return base.IsEnabled;
			}

			set
			{
				if(value)
				{
					this.Enable();
				}
				else
				{
					this.Disable();
				}
			}
		}


		public async void Enable()
		{
			base.IsEnabled = true;
			await this.FadeTo(1.0, 125);
		}

		public async void Disable()
		{
			base.IsEnabled = false;
			await this.FadeTo(0.25, 125);
		}

		protected async void OnButtonTapped(object sender, EventArgs args)
		{
			if (IsEnabled)
			{
				await this.FadeTo(0.25, 125);
				await this.FadeTo(1.0, 125);

				OnTapped?.Invoke(this, args);
			}
		}
	}
}
