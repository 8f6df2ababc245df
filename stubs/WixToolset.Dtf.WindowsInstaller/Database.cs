// Stand-in for Windows Installer, which these machines lack: packages are read by libmsi from
// Debian's msitools, which runs the same SQL as Windows Installer's database API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum DatabaseOpenMode
    {
        ReadOnly,
    }

    public class Database : IDisposable
    {
        private const uint LibmsiDbFlagsReadOnly = 1;
        private readonly List<View> _views = new List<View>();
        internal IntPtr Handle;

        /// <summary>
        /// Throws when the file is missing or is not a Windows Installer package.
        /// </summary>
        public Database(string filePath, DatabaseOpenMode mode)
        {
            if (!File.Exists(filePath))
            {
                // Errors here surface as FileNotFoundException, or as InvalidOperationException
                // from ThrowOnError, where DTF's Database reports open failures as
                // InstallerException.
                throw new FileNotFoundException("Package not found", filePath);
            }
            // The mode argument is ignored and the package always opens read-only, whereas DTF
            // opens it in the mode passed.
            Handle = LibMsi.libmsi_database_new(filePath, LibmsiDbFlagsReadOnly, IntPtr.Zero, out IntPtr error);
            LibMsi.ThrowOnError(Handle, error, filePath);
        }

        public View OpenView(string sql)
        {
            var view = new View(this, sql);
            _views.Add(view);
            return view;
        }

        public void Dispose()
        {
            _views.ForEach(view => view.Dispose());
            if (Handle != IntPtr.Zero)
            {
                LibMsi.g_object_unref(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }

    public class View : IDisposable
    {
        private IntPtr _query;

        internal View(Database database, string sql)
        {
            _query = LibMsi.libmsi_query_new(database.Handle, sql, out IntPtr error);
            LibMsi.ThrowOnError(_query, error, sql);
        }

        /// <summary>
        /// Runs the query with the record's fields bound, in order, to its ? parameters.
        /// </summary>
        public void Execute(Record executeParams)
        {
            // A null record throws here, whereas DTF's View.Execute accepts null for a query
            // without parameters.
            IntPtr record = LibMsi.libmsi_record_new((uint)executeParams.FieldCount);
            try
            {
                for (uint field = 1; field <= executeParams.FieldCount; field++)
                {
                    if (executeParams[(int)field] is int number)
                    {
                        LibMsi.libmsi_record_set_int(record, field, number);
                    }
                    else
                    {
                        LibMsi.libmsi_record_set_string(record, field, executeParams.GetString((int)field));
                    }
                }
                bool done = LibMsi.libmsi_query_execute(_query, record, out IntPtr error);
                LibMsi.ThrowOnError(done ? _query : IntPtr.Zero, error, "query");
            }
            finally
            {
                LibMsi.g_object_unref(record);
            }
        }

        /// <summary>
        /// The next row as a record of text fields, or null when no row is left.
        /// </summary>
        public Record Fetch()
        {
            IntPtr row = LibMsi.libmsi_query_fetch(_query, out IntPtr error);
            if (row == IntPtr.Zero)
            {
                LibMsi.g_clear_error(ref error);
                return null;
            }
            try
            {
                var record = new Record((int)LibMsi.libmsi_record_get_field_count(row));
                for (uint field = 1; field <= record.FieldCount; field++)
                {
                    IntPtr text = LibMsi.libmsi_record_get_string(row, field);
                    // Every field is copied as text, whereas DTF's Record keeps a field's integer
                    // type.
                    record[(int)field] = Marshal.PtrToStringAnsi(text);
                    LibMsi.g_free(text);
                }
                return record;
            }
            finally
            {
                LibMsi.g_object_unref(row);
            }
        }

        public void Dispose()
        {
            if (_query != IntPtr.Zero)
            {
                LibMsi.g_object_unref(_query);
                _query = IntPtr.Zero;
            }
        }
    }

    internal static class LibMsi
    {
        private const string Msi = "libmsi.so.0";
        private const string GLib = "libglib-2.0.so.0";
        private const string GObject = "libgobject-2.0.so.0";

        [DllImport(Msi)] internal static extern IntPtr libmsi_database_new(string path, uint flags, IntPtr persist, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_new(IntPtr database, string query, out IntPtr error);
        [DllImport(Msi)] internal static extern bool libmsi_query_execute(IntPtr query, IntPtr record, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_query_fetch(IntPtr query, out IntPtr error);
        [DllImport(Msi)] internal static extern IntPtr libmsi_record_new(uint count);
        [DllImport(Msi)] internal static extern uint libmsi_record_get_field_count(IntPtr record);
        [DllImport(Msi)] internal static extern bool libmsi_record_set_int(IntPtr record, uint field, int value);
        [DllImport(Msi)] internal static extern bool libmsi_record_set_string(IntPtr record, uint field, string value);
        [DllImport(Msi)] internal static extern IntPtr libmsi_record_get_string(IntPtr record, uint field);
        [DllImport(GObject)] internal static extern void g_object_unref(IntPtr gObject);
        [DllImport(GLib)] internal static extern void g_free(IntPtr memory);
        [DllImport(GLib)] internal static extern void g_clear_error(ref IntPtr error);

        /// <summary>
        /// A null result means failure: the GError's message (after its domain and code) is thrown.
        /// </summary>
        internal static void ThrowOnError(IntPtr result, IntPtr error, string subject)
        {
            if (result != IntPtr.Zero)
            {
                return;
            }
            string message = error == IntPtr.Zero ? "failed" : Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(error, 8));
            g_clear_error(ref error);
            throw new InvalidOperationException($"Windows Installer: {subject}: {message}");
        }
    }
}
