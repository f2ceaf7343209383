/*
 * Subscribes to LanguageManager.LocalizationChanged through a weak event, so a view model that
 * listens for language changes can still be collected.
 */
using System;
using System.Windows;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public static class LocalizationChangedWeakEventManager
    {
        public static void AddHandler(LanguageManager source, EventHandler<LocalizationEventArgs> handler)
        {
            WeakEventManager<LanguageManager, LocalizationEventArgs>.AddHandler(source, nameof(LanguageManager.LocalizationChanged), handler);
        }
    }
}
