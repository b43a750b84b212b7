using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Null checks, error logging and stream-style operations over lists; in the global namespace so
/// every file can call them.
/// </summary>
public static class CommonExtensions
{
    public static bool IsNull(this object self)
    {
        return self == null;
    }

    public static bool IsNotNull(this object self)
    {
        return self != null;
    }

    /// <summary>
    /// Logs the exception with the caller's type to standard error.
    /// </summary>
    public static void Error(this object self, Exception e)
    {
        Console.Error.WriteLine("[" + self.GetType().FullName + "] " + e);
    }

    public static IEnumerable<T> Stream<T>(this IEnumerable<T> self)
    {
        return self;
    }

    public static IEnumerable<T> Filter<T>(this IEnumerable<T> self, Func<T, bool> predicate)
    {
        return self.Where(predicate);
    }

    public static void ForEach<T>(this IEnumerable<T> self, Action<T> action)
    {
        foreach (var item in self)
        {
            action(item);
        }
    }

    public static bool MatchAll<T>(this IEnumerable<T> self, Func<T, bool> predicate)
    {
        return self.All(predicate);
    }

    public static bool MatchAny<T>(this IEnumerable<T> self, Func<T, bool> predicate)
    {
        return self.Any(predicate);
    }
}
