/*
 * A settings class whose constructor and two event handlers have empty bodies.
 */
using System.Configuration;
using System.ComponentModel;

namespace ElmeNo
{
		internal sealed partial class MySetttingsFile
		{
			public MySetttingsFile()
			{
			}

			void SettingChangingEventHandler(object sender, SettingChangingEventArgs e)
			{
			}

			void SettingsSavingEventHandler(object sender, CancelEventArgs e)
			{
			}
		}
}
