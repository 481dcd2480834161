/*
 * Collects Dock and ImportantLocation instances into static lists by subscribing to their static
 * Register events. Awake clears both lists so each new pool starts empty. OnDestroy unsubscribes
 * but leaves the lists filled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using VeldeFen.Highwater.Game.Realtime.Docks;

namespace VeldeFen.Highwater.Game.Realtime.Locations
{
    public class LocationsPool : MonoBehaviour
    {
        private static readonly List<Dock> _DOCKS = new List<Dock>();

        /// <summary>
        /// Exposes the same list instance, so callers can change its contents.
        /// </summary>
        public static List<Dock> Docks => _DOCKS;

        private static readonly List<ImportantLocation> _IMPORTANT_LOCATIONS = new List<ImportantLocation>();

        public static List<ImportantLocation> ImportantLocations => _IMPORTANT_LOCATIONS;

        private void Awake()
        {
            _DOCKS.Clear();
            _IMPORTANT_LOCATIONS.Clear();

            Dock.Register += RegisterDock;
            ImportantLocation.Register += RegisterImportantLocation;
        }

        private void OnDestroy()
        {
            Dock.Register -= RegisterDock;
            ImportantLocation.Register -= RegisterImportantLocation;
        }

        private void RegisterDock(Dock dock)
        {
            // The Contains check keeps an instance from being listed twice if it registers again;
            // this also holds for important locations.
            if (!_DOCKS.Contains(dock))
            {
                _DOCKS.Add(dock);
            }
        }

        private void RegisterImportantLocation(ImportantLocation importantLocation)
        {
            if (!_IMPORTANT_LOCATIONS.Contains(importantLocation))
            {
                _IMPORTANT_LOCATIONS.Add(importantLocation);
            }
        }
    }
}
