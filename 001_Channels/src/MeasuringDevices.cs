/*
 * Holds static tables of device types, messages and groups shared by all callers, with lookups by
 * device name. CreateData builds empty tables with their column schemas. Assigning DeviceTypes
 * builds a name-sorted view and two arrays of names and Device objects in that sorted order, so
 * the index returned by the view's Find also indexes the arrays. DeviceTypes must be set, directly
 * or through CreateData, before AppToPhyString or Find is called, since both dereference the view
 * or table.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Channels
{
    // класс с перечнем параметров измеряемых устройств    
    // в том числе:
    // - таблицами DeviceTypes (таб. типов измеряемых устройст), Messages (сообщений про достижении границ)
    // - поиском устройства по имени
	public class MeasuringDevices {
         static DataTable devtypes,messages,groups;
         static string[] devnames;
         static object[] devices;
         static DataView dv;
         static public  DataTable DeviceTypes
         { get{return devtypes;}
           // The arrays are rebuilt on every assignment; rows added to the table afterwards do not
           // appear in them.
           set{devtypes=value;
            int lastindex=devtypes.Rows.Count;
            devices=new Device[lastindex];
            devnames=new String[lastindex];
            dv=devtypes.DefaultView;
            // Sorting by name lets the view's Find search on name and fixes the order the arrays
            // follow.
            dv.Sort="name";
            for(int j=0;j<lastindex;++j)
            {
              devnames[j]=(string)dv[j]["name"];
              Device t=new Device();
              // Each Device gets only its Name here; the row's other columns are not copied into
              // it.
              t.Name=devnames[j];
              devices[j]=t;
            }
           }
        }
        /// <summary>
        /// Возвращат строку значения с единицами из значения АЦП
        /// </summary>
        /// <param name="devname">Строка - имя устройства</param>
        /// <param name="appval">физическое значение в коде АЦП</param>
        static public string AppToPhyString(string devname,int appval)
        { int sindex=dv.Find(devname); // на каком месте данное устройство
          // An unknown name gives an empty string rather than an error.
          if(sindex==-1)return ""; // нет такого устройства
          Device t=(Device)devices[sindex];
          return t.PhyTextValue(appval);  // есть
        }
         static public DataTable Messages{
                       get{return messages;}
                       set{messages=value;}}
         static public DataTable Groups{
                       get{return groups;}
                       set{groups=value;}}
        /// <summary>
        /// Поиск строки типа устройства по имени
        /// </summary>
        /// <param name="dev">устройство</param>
        static public DataRowView Find(string dev)
        {
          DataRowView rv=null;
          // DefaultView is the same view the setter sorted, so sorting by name again keeps indices
          // in step with the arrays.
          DataView d=devtypes.DefaultView;
          d.Sort="name";
          int i=d.Find(dev);
          // Returns null when the name is absent.
          if(i>-1)
          { rv=d[i];}
          return rv;
        }
        static public string[] DeviceNames{get{ return devnames;}}
        static public void CreateData()
        { // схема устройств
            DataColumn dc;
            DataTable md =new DataTable("Groups"); // объект-палитра
            dc =new DataColumn( "id",typeof(System.Int32));dc.DefaultValue=0;md.Columns.Add(dc);
            dc =new DataColumn( "name",typeof(System.String));dc.DefaultValue="";md.Columns.Add(dc);
            groups=md;
            md =new DataTable("Messages"); // объект-палитра
            dc =new DataColumn( "id",typeof(System.Int32));dc.DefaultValue=0;md.Columns.Add(dc);
            dc =new DataColumn( "name",typeof(System.String));dc.DefaultValue="";md.Columns.Add(dc);
            dc =new DataColumn( "device",typeof(System.String));dc.DefaultValue="";md.Columns.Add(dc);
            dc =new DataColumn( "bgcolor",typeof(System.String));dc.DefaultValue="";md.Columns.Add(dc);
            dc =new DataColumn( "focolor",typeof(System.String));dc.DefaultValue="";md.Columns.Add(dc);
            messages=md;
            md =new DataTable("Devices"); // объект-палитра
            dc =new DataColumn( "id",typeof(System.Int32));dc.DefaultValue=0;md.Columns.Add(dc);
            dc =new DataColumn( "name",typeof(System.String));dc.DefaultValue="";md.Columns.Add(dc);
            // Device defaults: raw range 0..65535, physical range 0..100, precision 1, unit "ед.".
            dc =new DataColumn( "appmin",typeof(System.Int32));dc.DefaultValue=0;md.Columns.Add(dc);
            dc =new DataColumn( "appmax",typeof(System.Int32));dc.DefaultValue=65535;md.Columns.Add(dc);
            dc =new DataColumn( "phymin",typeof(System.Double));dc.DefaultValue=0.0;md.Columns.Add(dc);
            dc =new DataColumn( "phymax",typeof(System.Double));dc.DefaultValue=100.0;md.Columns.Add(dc);
            dc =new DataColumn( "preciz",typeof(System.Int32));dc.DefaultValue=1;md.Columns.Add(dc);
            dc =new DataColumn( "edizm",typeof(System.String));dc.DefaultValue="ед.";md.Columns.Add(dc);
            // Assigning through the property with no rows yet leaves the name and device arrays
            // empty but ready.
            DeviceTypes=md;
        }
	}
}
