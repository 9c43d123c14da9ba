/*
 * Wraps a native machine index entry record: ID and flags are read straight from fixed byte
 * offsets of the unmanaged struct, while child entries and text live in managed fields, and
 * Dispose releases the native record.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Microsoft.Win32;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using BuzzGUI.Interfaces;
using System.Collections.ObjectModel;

using msclr;

namespace BuzzGUI
{
    internal class MachineIndexEntry : IMachineIndexEntry, IDisposable
    {
        /// <summary>
        /// Native record owned by this entry; the ID and flag getters dereference it, so it must be
        /// non-null when they are read.
        /// </summary>
        public unsafe MachineIndexEntryInfo* info;
        public List<IMachineIndexEntry> subEntries;
        public string text;

        unsafe void FreeInfo()
        {
            if (info != null)
                NativeMethods.DestroyMachineIndexEntryInfo(info, 1U);
        }

        public virtual ReadOnlyCollection<IMachineIndexEntry> SubEntries
        {
            get
            {
                // Builds a new read-only view over subEntries on each call, so later changes to
                // the list show through it.
                return new ReadOnlyCollection<IMachineIndexEntry>(subEntries);
            }
        }

        public virtual string Text
        {
            get { return text; }
        }

        public virtual unsafe int ID
        {
            // The ID is the 32-bit int at byte offset 12; the three flags are single bytes at
            // offsets 16, 17 and 18, where nonzero means true.
            get { return *(int*)((nint)info + 12); }
        }

        public virtual unsafe bool IsEnabled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return *(byte*)((nint)info + 16) != 0; }
        }

        public virtual unsafe bool IsSeparator
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return *(byte*)((nint)info + 17) != 0; }
        }

        public virtual unsafe bool IsLabel
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return *(byte*)((nint)info + 18) != 0; }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool managed)
        {
            // In this class only Dispose() passes true, so the native record is freed only by that
            // call.
            if (managed)
            {
                FreeInfo();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
