/*
 * Log for a run: info lines, logged exceptions gathered in Errors, key-value entries with a lookup
 * by key, and the file system it writes through.
 */
using System;
using System.Collections.Generic;

namespace ZalraTix.FileAccessLayer.Interface
{
    public interface IRegistrationLog
    {
        void Info(string message);
        void Error(Exception error);
        string GetValue(string key);
        void KeyValuePair(string key, string value);
        List<Exception> Errors { get; }
        IVeldaliaFileSystem FileSystem { get; }
    }
}
