/*
 * Extension methods that turn a sequence into a List or ObservableCollection, treating null as
 * empty, and that flatten an exception and its inner exceptions into one block of text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace SPAInternal
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// The items of an untyped collection (e.g. a StringCollection) as a list.
        /// </summary>
        public static List<T> ToList<T>(this IEnumerable items)
        {
            List<T> list = new List<T>();
            if (items != null)
            {
                // Using T as the loop variable casts each item, so an item of another type throws
                // InvalidCastException.
                foreach (T item in items)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            // A null source gives an empty collection instead of throwing.
            return items == null ? new ObservableCollection<T>() : new ObservableCollection<T>(items);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// Message, type and stack trace of an exception and of each inner exception.
        /// </summary>
        public static string ToFormattedExceptionString(this Exception exception)
        {
            StringBuilder text = new StringBuilder();
            // Walks the InnerException chain from the outermost exception. Every exception after
            // the first gets an "Inner exception:" heading.
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                {
                    text.AppendLine("Inner exception:");
                }
                text.AppendLine(e.GetType().FullName + ": " + e.Message);
                // StackTrace is null for an exception that was never thrown, and AppendLine(null)
                // then writes only a line break.
                text.AppendLine(e.StackTrace);
            }
            return text.ToString();
        }
    }
}
