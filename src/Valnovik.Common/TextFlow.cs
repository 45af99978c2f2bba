using System.Collections.Concurrent;
using Microsoft.Win32;

namespace Valnovik.Common;

public enum TextFlow { Neutral, LeftToRight, RightToLeft }
