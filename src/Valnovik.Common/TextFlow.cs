/*
 * Declares a three-valued text direction: neutral, left-to-right or right-to-left.
 */
namespace Valnovik.Common;

public enum TextFlow { Neutral, LeftToRight, RightToLeft }
