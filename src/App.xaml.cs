using System.Runtime.CompilerServices;
using System.Windows;

namespace Device_Config_Tool
{
	public partial class App : Application
	{
	}
}
