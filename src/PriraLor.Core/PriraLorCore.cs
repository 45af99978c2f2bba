using System.Text.Json;
using System.Windows.Forms;
using Valnovik.Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;

namespace PriraLor.Core;

public enum CalendarScope { Day, Week, Month, Year }

public enum UnitKind { Length, Mass, Area, Volume, Temperature, Speed, Data, Energy, Pressure, Angle }
