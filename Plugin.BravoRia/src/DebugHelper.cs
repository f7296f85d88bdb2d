using System;
using System.Collections.Generic;


using Plugin.BravoRia.Abstractions;


/*
 * Extensions/Helper functions
 */
namespace Plugin.BravoRia
{
    internal static class DebugHelper
    {
        #region Properties
        /// <summary>
        /// Entries are never removed, so every object passed in stays referenced. Keys compare by
        /// Equals, so equal objects share one id.
        /// </summary>
        static Dictionary<System.Object, uint> _objectIds = new Dictionary<System.Object, uint>();
        static uint _nextId = 0;
        #endregion


        #region Extensions DebugInfo
        /// <summary>
        /// Extensions method of object class to get Identity value
        /// This method is Extesions 
        /// 
        /// Value is valid until application end
        /// 
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string GetId(this System.Object o)
        {
            uint id = 0;

            if (_objectIds.ContainsKey(o))
            {
                id = _objectIds[o];
            }
            else
            {
                // Post-increment: the first object gets 0.
                id = _nextId++;
                _objectIds[o] = id;
            }

            return id.ToString();
        }
        #endregion
    }
}
