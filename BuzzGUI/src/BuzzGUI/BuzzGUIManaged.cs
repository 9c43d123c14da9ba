/*
 * Managed wrappers expose native Buzz host data through the BuzzGUI interfaces, alongside small
 * holders that pair an HwndSource with its host Window. MenuItem and MachineInfo keep raw pointers
 * into native structures and read most properties through them on each access, while Instrument
 * stores plain values. A MenuItem tree is built recursively from one native MenuItemInfo, and only
 * the root wrapper releases that native tree, so every node in it shares a single native owner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BuzzGUI.ParameterWindow;
using BuzzGUI.SequenceEditor;
using BuzzGUI.Common;
using BuzzGUI.Common.Input;
using BuzzGUI.Common.Settings;
using BuzzGUI.MachineView;
using BuzzGUI.WavetableView;
using BuzzGUI.PatternEditor;
using BuzzGUI.PianoKeyboard;
using BuzzGUI.Interfaces;
using BuzzGUI.ToolBar;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using BuzzGUI.BuzzUpdate;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Security;
using System.Xml.XPath;

using msclr;

using BT = BuzzGUI.Interfaces.BuzzTheme;


#pragma warning disable 1591
#pragma warning disable 1573	// missing XML comment for param

namespace BuzzGUI
{
  #region ThemeColorIndex
  class ThemeColorIndex : IIndex<string, Color>
  {
    public ThemeColorIndex() {}
  }

  #endregion

  #region MenuItemInfo
  
  /// <summary>
  /// Wraps one native menu entry; the root instance owns the whole native tree and frees it on
  /// Dispose, while child instances only hold pointers into that tree, so children are read through
  /// only while the root is undisposed.
  /// </summary>
  class MenuItem : IMenuItem, IDisposable
  {
    unsafe public MenuItemInfo* info;
    public bool root;
    public List<IMenuItem> children;
    public string text;

    unsafe public MenuItem(MenuItemInfo* pe, bool root)
    {
      this.root = root;
      this.info = pe;
      // Text is copied into a managed string once here, so it stays readable after disposal; ID
      // and the flags are read live from info.
      text = new string(NativeMethods.GetText(&info->Text));
      children = new List<IMenuItem>();
      // A null Children pointer marks a leaf; each child is wrapped with root set to false, so it
      // never frees native memory itself.
      if(info->Children != null)
        for(int i = 0; i < info->Children->Count; i++)
          children.Add(new MenuItem((*info->Children)[i], false));
    }
    #region IMenuItem Members

    public ReadOnlyCollection<IMenuItem> Children { get { return new ReadOnlyCollection<IMenuItem>(children); } }
    public string Text { get { return text; } }
    unsafe public int ID { get { return info->ID; } }
    unsafe public bool IsEnabled { get { return info->IsEnabled; } }
    unsafe public bool IsSeparator { get { return info->IsSeparator; } }
    unsafe public bool IsLabel { get { return info->IsLabel; } }
    unsafe public bool IsChecked { get { return info->IsChecked; } }

#endregion

    protected virtual unsafe void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Only the root frees native memory, and info is then nulled so a second Dispose skips the
        // release.
        if (this.root)
        {
          MenuItemInfo* pinfo = this.info;
          if (pinfo != null)
          {
            NativeMethods.DestroyMenuItemInfo(pinfo, 1);
            this.info = null;
          }
        }
      }
    }

    #region IDisposable Members

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #endregion
  }
  #endregion

  #region Instrument
  class Instrument : IInstrument
  {
    string name;
    IMachineDLL machineDLL;
    InstrumentType type;

    /// <summary>
    /// The raw int is cast without a range check, so an unknown value becomes an unnamed
    /// InstrumentType.
    /// </summary>
    public Instrument(string name, IMachineDLL machinedll, int type) 
    { 
      this.name = name; 
      this.machineDLL = machinedll; 
      this.type = (InstrumentType)type; 
    }
    #region IInstrument Members
    public string Name { get { return name; } }
    public IMachineDLL MachineDLL { get { return machineDLL; } }
    public InstrumentType Type { get { return type; } }
    #endregion
  }
  #endregion

  #region ManagedToolBarGUI
  /// <summary>
  /// Source and HostWindow start null; only the control is set on construction.
  /// </summary>
  class ManagedToolBarGUI
  {
    public UserControl Control;
    public HwndSource Source;
    public Window HostWindow;
    public ManagedToolBarGUI(UserControl uc) { this.Control = uc; }
  }
  #endregion

  #region ManagedMVGUI

  class ManagedMVGUI
  {
    public HwndSource Source;
    public Window HostWindow;
  }
  #endregion

  #region ManagedSeqEdGUI
  class ManagedSeqEdGUI
  {
    public HwndSource Source;
    public Window HostWindow;
    public bool newPE;
  }
  #endregion

  #region ManagedWTGUI
  class ManagedWTGUI
  {
    public HwndSource Source;
    public Window HostWindow;
  }
  #endregion

  #region MachineInfo
  class MachineInfo : IMachineInfo
  {
    unsafe public CMachineInfo* NativeInfo;

    unsafe public MachineInfo(CMachineInfo* pmi)
    {
      NativeInfo = pmi;
    }

    #region IMachineInfo Members
    unsafe public MachineType Type { get { return (MachineType)(NativeInfo->Type); } }
    /// <summary>
    /// Version packs two 16-bit halves: for a native 0x00030002, Version is 2 and InternalVersion
    /// is 3.
    /// </summary>
    unsafe public int Version { get { return NativeInfo->Version & 0xffff; } }
    unsafe public int InternalVersion { get { return NativeInfo->Version >> 16; } }
    unsafe public MachineInfoFlags Flags { get { return (MachineInfoFlags)(NativeInfo->Flags); } }
    unsafe public int MinTracks { get { return NativeInfo->MinTracks; } }
    unsafe public int MaxTracks { get { return NativeInfo->MaxTracks; } }
    unsafe public string Name { get { return new string(NativeInfo->Name); } }
    unsafe public string ShortName { get { return new string(NativeInfo->ShortName); } }
    unsafe public string Author { get { return new string(NativeInfo->Author); } }
    #endregion
  }
  #endregion
}
