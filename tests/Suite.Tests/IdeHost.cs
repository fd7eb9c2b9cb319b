using System;
using System.Windows.Forms;
using calrero;

/// <summary>The IDE's main window in the test process, with its data files in ExeDir.</summary>
public sealed class IdeHost : IDisposable
{
	public readonly Fregat Main;

	public IdeHost()
	{
		ExeDir.Clean();
		ExeDir.Provision();
		Main = new Fregat();
		Main.Show();
		TrayHost.Pump(300);
	}

	/// <summary>Clicks the menu item at a path such as "Файл,Создать".</summary>
	public void Menu(string path)
	{
		MenuItem item = MenuItem(path);
		if(item == null)
			throw new ArgumentException("no menu item " + path);
		item.PerformClick();
		TrayHost.Pump(100);
	}

	/// <summary>The menu item at a path such as "Файл,Создать", or null.</summary>
	public MenuItem MenuItem(string path)
	{
		Menu m = Main.Menu;
		MenuItem item = null;
		foreach(string name in path.Split(','))
		{
			if(m == null)
				return null;
			item = null;
			foreach(MenuItem mi in m.MenuItems)
				if(mi.Text == name)
					item = mi;
			m = item;
		}
		return item;
	}

	public void Dispose()
	{
		Main.Dispose();
		TrayHost.Pump(100);
		ExeDir.Clean();
	}
}
