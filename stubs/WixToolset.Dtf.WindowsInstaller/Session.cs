// Stand-in for Windows Installer, which these machines lack: the session that the host hands a
// custom action. Properties, CustomActionData and log lines are what a host would give and show.
using System;
using System.Collections.Generic;
using System.IO;

namespace WixToolset.Dtf.WindowsInstaller
{
    public enum InstallMessage
    {
        ActionStart = 0x08000000,
        Progress = 0x0A000000,
    }

    public enum ActionResult
    {
        Success,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }

    public class Session
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private readonly TextWriter _log;
        private int _progressTotal;
        private int _progressDone;

        /// <summary>
        /// The host's part: the deferred action's data, and where its log and status lines go.
        /// </summary>
        public Session(CustomActionData customActionData, TextWriter log)
        {
            CustomActionData = customActionData;
            _log = TextWriter.Synchronized(log);
        }

        public CustomActionData CustomActionData { get; }

        /// <summary>
        /// An installer property; one that was never set reads as empty, as in Windows Installer.
        /// </summary>
        public string this[string property]
        {
            get => _properties.TryGetValue(property, out var value) ? value : "";
            set => _properties[property] = value;
        }

        public void Log(string msg)
        {
            _log.WriteLine(msg);
        }

        /// <summary>
        /// ActionStart shows field 1 and the status text of field 2. Progress field 1 is 0 to reset
        /// the bar to the total in field 2, and 2 to move it on by field 2.
        /// </summary>
        public void Message(InstallMessage messageType, Record record)
        {
            if (messageType == InstallMessage.ActionStart)
            {
                _log.WriteLine($"{record[1]}: {record[2]}");
            }
            else if (messageType == InstallMessage.Progress)
            {
                if (Convert.ToInt32(record[1]) == 0)
                {
                    _progressTotal = Convert.ToInt32(record[2]);
                    _progressDone = 0;
                }
                else if (Convert.ToInt32(record[1]) == 2)
                {
                    _progressDone += Convert.ToInt32(record[2]);
                }
                _log.WriteLine($"Progress: {_progressDone}/{_progressTotal}");
            }
        }
    }

    /// <summary>
    /// The KEY=VALUE;KEY=VALUE text that a deferred custom action gets; a missing key reads null.
    /// </summary>
    public class CustomActionData
    {
        private readonly Dictionary<string, string> _data = new Dictionary<string, string>();

        public CustomActionData(string keyValueList)
        {
            foreach (var pair in (keyValueList ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    _data[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
            }
        }

        public string this[string key] => _data.TryGetValue(key, out var value) ? value : null;
    }

    /// <summary>
    /// Fields are numbered from 1; field 0 is kept as in Windows Installer records.
    /// </summary>
    public class Record : IDisposable
    {
        private readonly object[] _fields;

        public Record(int fieldCount)
        {
            _fields = new object[fieldCount + 1];
        }

        public Record(params object[] fields) : this(fields.Length)
        {
            fields.CopyTo(_fields, 1);
        }

        internal int FieldCount => _fields.Length - 1;

        public object this[int field]
        {
            get => _fields[field];
            set => _fields[field] = value;
        }

        public string GetString(int field)
        {
            return Convert.ToString(_fields[field]);
        }

        /// <summary>
        /// Windows Installer closes the record's handle here; this record has none, and lets its
        /// fields go.
        /// </summary>
        public void Dispose()
        {
            Array.Clear(_fields, 0, _fields.Length);
        }
    }
}
