/*
 * Converts raw ADC codes to physical values and back along the straight line through (AppMin,
 * PhyMin) and (AppMax, PhyMax), and classifies a physical value against percent bounds of the
 * scale. Setting Name or deserializing reloads range, precision and units from MeasuringDevices.
 * AppToPhy stores its result for NormalizedValue, and CheckScale stores the message that
 * ScaleMessage returns, so each reader needs its writer called first.
 */
using System;
using System.ComponentModel;
using System.Data;

namespace Channels
{
	/// <summary>
	/// Измерительное устройство: линейный пересчет кода АЦП в физическую величину и границы шкалы
	/// </summary>
	[TypeConverter(typeof(DeviceConverter))]
	public class Device
	{
		private string _name = "";
		private int _appmin = 0;
		private int _appmax = 65535;
		private double _phymin = 0.0;
		private double _phymax = 100.0;
		private int _preciz = 1;
		private string _edizm = "ед.";
		// границы зон шкалы в процентах: ниже нормы, норма, выше нормы
		private double[] _scale = { 0.0, 0.0, 100.0, 100.0 };
		/// <summary>
		/// Written by AppToPhy and read by NormalizedValue; CheckScale does not update it.
		/// </summary>
		private double _lastphy;
		private string _message = "";

		public Device()
		{
		}

		[Description("Тип устройства из таблицы устройств")]
		public string Name
		{
			get { return _name; }
			// Assigning a name reloads the ranges, precision and units from the device table, so
			// values typed into them before the name is set are replaced when the name is found.
			set { _name = value; ReInit(); }
		}

		[Description("Минимум кода АЦП")]
		public int AppMin
		{
			get { return _appmin; }
			set { _appmin = value; }
		}

		[Description("Максимум кода АЦП")]
		public int AppMax
		{
			get { return _appmax; }
			set { _appmax = value; }
		}

		[Description("Минимум физической величины")]
		public double PhyMin
		{
			get { return _phymin; }
			set { _phymin = value; }
		}

		[Description("Максимум физической величины")]
		public double PhyMax
		{
			get { return _phymax; }
			set { _phymax = value; }
		}

		[Browsable(false)]
		public double PhyDiap
		{
			get { return _phymax - _phymin; }
		}

		[Description("Число знаков после запятой")]
		public int Precision
		{
			get { return _preciz; }
			set { _preciz = value; }
		}

		[Description("Единицы измерения")]
		public string Units
		{
			get { return _edizm; }
			set { _edizm = value; }
		}

		[Description("Границы зон шкалы, %: начало, нижняя граница нормы, верхняя граница нормы, конец")]
		public double[] PercentScale
		{
			get { return _scale; }
			set { _scale = value; }
		}

		/// <summary>
		/// Загрузка параметров из строки таблицы типов устройств с именем Name
		/// </summary>
		public void ReInit()
		{
			if(MeasuringDevices.DeviceTypes == null || _name == "")
				return;
			DataRowView r = MeasuringDevices.Find(_name);
			if(r == null)
				return;
			_appmin = Convert.ToInt32(r["appmin"]);
			_appmax = Convert.ToInt32(r["appmax"]);
			_phymin = Convert.ToDouble(r["phymin"]);
			_phymax = Convert.ToDouble(r["phymax"]);
			_preciz = Convert.ToInt32(r["preciz"]);
			_edizm = Convert.ToString(r["edizm"]);
		}

		public double AppToPhy(int app)
		{
			if(_appmax == _appmin)
				_lastphy = _phymin;
			else
				_lastphy = _phymin + (app - _appmin) * PhyDiap / (_appmax - _appmin);
			return _lastphy;
		}

		public int PhyToApp(double phy)
		{
			if(PhyDiap == 0)
				return _appmin;
			// Inverse of AppToPhy, rounded to the nearest code: with the defaults, 50.0 gives
			// 32767.5, which Math.Round sends to the even 32768.
			return (int)Math.Round(_appmin + (phy - _phymin) * (_appmax - _appmin) / PhyDiap);
		}

		/// <summary>
		/// Последнее пересчитанное значение в долях шкалы (0..1)
		/// </summary>
		public double NormalizedValue()
		{
			if(PhyDiap == 0)
				return 0;
			return Math.Max(0.0, Math.Min(1.0, (_lastphy - _phymin) / PhyDiap));
		}

		/// <summary>
		/// Проверка выхода за границы нормы; true, если значение вне нормы
		/// </summary>
		public bool CheckScale(double phy)
		{
			// Only the two inner bounds are compared; with range 0..100 and scale {0, 20, 80,
			// 100}, a value of 90 is 90 percent and gives "выше нормы".
			double percent = PhyDiap == 0 ? 0 : (phy - _phymin) * 100 / PhyDiap;
			if(percent < _scale[1])
				_message = "ниже нормы";
			else if(percent > _scale[2])
				_message = "выше нормы";
			else
				_message = "";
			return _message != "";
		}

		public string ScaleMessage()
		{
			return _message;
		}

		public string PhyTextValue(int app)
		{
			return Math.Round(AppToPhy(app), _preciz).ToString() + " " + _edizm;
		}

		public object[] SerializeObject()
		{
			return new object[] { _name, _appmin, _appmax, _phymin, _phymax, _preciz, _edizm, _scale };
		}

		public void DeserializeObject(object[] so)
		{
			_name = (string)so[0];
			_appmin = (int)so[1];
			_appmax = (int)so[2];
			_phymin = (double)so[3];
			_phymax = (double)so[4];
			_preciz = (int)so[5];
			_edizm = (string)so[6];
			_scale = (double[])so[7];
			// ReInit runs after the saved values are restored, so for a name found in the table
			// its range, precision and units win over the saved ones; the scale array is kept.
			ReInit();
		}
	}
}
