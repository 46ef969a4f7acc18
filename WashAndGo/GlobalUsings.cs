// Main writes FormSwitcher.MoveingTypes, reaching the enum through its property FormSwitcher.
// C# reads that as the type only where the simple name FormSwitcher names the property's type
// GuiUtils.FormSwitcher, and Main has no using for GuiUtils: this alias (C# 10) gives it one.
global using FormSwitcher = GuiUtils.FormSwitcher;
