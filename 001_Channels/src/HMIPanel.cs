using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Channels
{
	/// <summary>
	/// Один экран HMI: панель с элементами, их источник данных ПЛК и общий список картинок
	/// </summary>
	public class HMIPanel
	{
		private Control owner;
		private Panel panel;
		private Timer timer;
		private PropertyGrid propertygrid;
		private IPlc plc;
		private bool designmode;
		private string caption = "HMI";
		private ImageList imagelist = new ImageList();
		private int gridx = 8;
		private int gridy = 8;
		private ArrayList elements = new ArrayList();

		public HMIPanel(Control owner)
		{
			this.owner = owner;
		}

		public Panel Panel
		{
			get { return panel; }
			set { panel = value; }
		}

		public Timer Timer
		{
			get { return timer; }
			set { timer = value; }
		}

		public PropertyGrid PropertyGrid
		{
			get { return propertygrid; }
			set { propertygrid = value; }
		}

		public IPlc Interface
		{
			get { return plc; }
			set { plc = value; }
		}

		public bool DesignMode
		{
			get { return designmode; }
			set { designmode = value; }
		}

		public string CaptionText
		{
			get { return caption; }
			set { caption = value; }
		}

		public ImageList ImageList
		{
			get { return imagelist; }
		}

		public int gridX
		{
			get { return gridx; }
			set { gridx = value; }
		}

		public int gridY
		{
			get { return gridy; }
			set { gridy = value; }
		}

		/// <summary>
		/// Создание элементов экрана из их записей: в ячейке 0 каждой записи имя класса элемента
		/// </summary>
		public bool SetSerializableObject(ArrayList so)
		{
			panel.SuspendLayout();
			panel.Controls.Clear();
			elements.Clear();
			foreach(object[] record in so)
			{
				Type t = typeof(HMIPanel).Assembly.GetType("Channels." + (string)record[0]);
				if(t == null)
					continue;
				IBase element = (IBase)Activator.CreateInstance(t, new object[] { this, designmode });
				element.DeserializeObject(record);
				elements.Add(element);
			}
			panel.ResumeLayout();
			return true;
		}

		/// <summary>
		/// Обновление элементов по данным ПЛК
		/// </summary>
		public void ShowControls()
		{
			foreach(IBase element in elements)
			{
				try
				{
					element.ShowControl();
				}
				catch(Exception e)
				{
					Trace.WriteLine(element.cName + ": " + e.Message);
				}
			}
		}

		/// <summary>
		/// Анимация элементов
		/// </summary>
		public void AnimateControls()
		{
			foreach(IBase element in elements)
			{
				try
				{
					element.AnimateControl();
				}
				catch(Exception e)
				{
					Trace.WriteLine(element.cName + ": " + e.Message);
				}
			}
		}

		/// <summary>
		/// Отчет по шаблону: копия файла шаблона, '*' в имени выходного файла заменяется датой и временем
		/// </summary>
		public void Report(string template, string output)
		{
			string dir = Path.GetDirectoryName(Application.ExecutablePath);
			string name = output.Replace("*", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
			File.Copy(Path.Combine(dir, template), Path.Combine(dir, name), true);
		}
	}
}
