/*
 * Context-based marshaling helpers: a marshal_context collects nodes in _clean_up_list, and
 * disposing the context disposes each IDisposable node in list order. UnicodeStringMarshaler
 * copies a managed string into unmanaged HGlobal memory and writes the pointer into the caller's
 * slot, while NativeBuffer owns a native sbyte array; each releases its memory when disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace msclr.interop
{
  class context_node_base
  {
    public context_node_base() {}
    public static bool _Needs_Context = true;
  }

  class marshal_context : IDisposable
  {
    /// <summary>
    /// clean_up skips entries that are not IDisposable and never empties the list, so nodes stay
    /// referenced as long as the context does.
    /// </summary>
    internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

    public marshal_context() {}

    void clean_up()
    {
      IDisposable context;
      LinkedListNode<object> node = _clean_up_list.First;
      while(node != null)
      {
        context = node.Value as IDisposable;
        if(context != null)
          context.Dispose();
        node = node.Next;
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
      {
        clean_up();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  class NativeBuffer : context_node_base, IDisposable
  {
    unsafe sbyte* _ptr;

    unsafe void virtual_delete()
    {
      NativeMethods.DeleteArray(_ptr);
    }

    void finalizer_body()
    {
      virtual_delete();
    }

    /// <summary>
    /// Both branches free the buffer through DeleteArray; the class declares no finalizer, so the
    /// false branch runs only when Dispose(false) is called directly.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
      {
        virtual_delete();
      }
      else
      {
        finalizer_body();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }

  class UnicodeStringMarshaler : context_node_base, IDisposable
  {
    IntPtr _ip;

    // marshal from string to a native wide string
    public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
    {
      // A null string yields IntPtr.Zero and so a null char*; otherwise the NUL-terminated copy
      // stays valid until this marshaler is disposed.
      _ip = Marshal.StringToHGlobalUni(_from_object);
      *_to_object = (char*)_ip.ToPointer();
    }

    void virtual_delete_char()
    {
      // Covers the null-string case, where nothing was allocated.
      if(_ip != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(_ip);
      }
    }

    void finalizer_body_char()
    {
      virtual_delete_char();
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if(disposing)
      {
        virtual_delete_char();
      }
      else
      {
        finalizer_body_char();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
