/*
 * Exposes the server and reader running flags for Windows Forms data binding, raising
 * PropertyChanged only when a value actually changes. SwitchBool is a binding conversion handler
 * that inverts a bool, letting a control bind to the negated flag.
 */
using System;
using System.ComponentModel;

namespace DashServer
{
	public class UIModel : INotifyPropertyChanged
	{
		bool b_serverRunning;
		public bool bServerRunning
		{
			get
			{
				return b_serverRunning;
			}
			set
			{
				if (value != b_serverRunning)
				{
					b_serverRunning = value;
					NotifyPropertyChanged("bServerRunning");
				}
			}
		}

		bool b_readerRunning;
		public bool bReaderRunning
		{
			get
			{
				return b_readerRunning;
			}
			set
			{
				if (value != b_readerRunning)
				{
					b_readerRunning = value;
					NotifyPropertyChanged("bReaderRunning");
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public static void SwitchBool(object sender, System.Windows.Forms.ConvertEventArgs e)
		{
			e.Value = !(bool)e.Value;
		}
	}
}
