/*
 * Wraps the application's IsolatedStorageSettings for reading, writing and removing values by key.
 */
using System.IO.IsolatedStorage;

namespace pritavo
{
    public class ValueHelper
    {
        /// <summary>
        /// 保存本地数据，若存在赋值，若不存在添加
        /// </summary>
        public static void SetValue(string id, object value)
        {
            // Removing first makes the Contains check false, so the value is always added,
            // replacing any old one. Save then persists it.
            isolatedStorageSettings.Remove(id);
            if (!isolatedStorageSettings.Contains(id))
            isolatedStorageSettings.Add(id, value);
            isolatedStorageSettings.Save();
        }

        /// <summary>
        /// Returns null for a missing key, which cannot be told apart from a stored null.
        /// </summary>
        public static object GetValue(string id)
        {
            if (isolatedStorageSettings.Contains(id))
                return isolatedStorageSettings[id];
            else
                return null;
        }

        /// <summary>
        /// Unlike SetValue, this does not call Save.
        /// </summary>
        public static void ClearValue(string id)
        {
            if (isolatedStorageSettings.Contains(id))
                isolatedStorageSettings.Remove(id);
        }

        /// <summary>
        /// 本地存储。
        /// </summary>
        private static IsolatedStorageSettings isolatedStorageSettings = IsolatedStorageSettings.ApplicationSettings;

    }
}
