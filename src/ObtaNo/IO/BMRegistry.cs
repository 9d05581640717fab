/*
 * Static two-way lookup between serialisable types and short IDs, plus a map from CLR primitive
 * type names to one-character encoding codes. The static constructor fills both before any member
 * runs, giving the built-in types fixed IDs. More types can be added with an explicit ID or with
 * the next free counter value. Lookups return null, -1 or "@" for unknown keys instead of
 * throwing.
 */
using ObtaNo.Devices;
using System;
using System.Collections.Generic;

namespace ObtaNo.IO
{
    /// <summary>
    /// Maps serialisable types to their numeric identifiers and
    /// primitive type names to their encoding characters.
    /// </summary>
    public static class BMRegistry
    {
        /// <summary>
        /// Kept in step with idToType: each registration adds to both, so every ID maps back to
        /// exactly one type.
        /// </summary>
        private static Dictionary<Type, short> typeToId;
        private static Dictionary<short, Type> idToType;
        private static Dictionary<string, string> typeToEncoding;
        private static Dictionary<string, string> encodingToType;

        /// <summary>
        /// Counter for the RegisterType overload without an explicit ID; it skips the IDs in use.
        /// </summary>
        private static short counter = 0;

        private static bool initialised = false;
        static BMRegistry()
        {
            typeToId = new Dictionary<Type, short>();
            idToType = new Dictionary<short, Type>();
            typeToEncoding = new Dictionary<string, string>();
            encodingToType = new Dictionary<string, string>();

            //Make sure we only initialise this class once
            if (!initialised)
            {
                initialised = true;

                //Register the base types. Because of the way BM works, these types
                //will always keep the same IDs
                RegisterTypes();
                RegisterEncodings();
                RegisterClassMappings();

            }
        }

        #region type registration

        private static void RegisterTypes()
        {

            // The IDs left out here (15, 17, 18, 20 and 21) are the first ones RegisterType(Type)
            // hands out.
            RegisterType(typeof(Packet), 0);
            RegisterType(typeof(BMAddress), 1);
            RegisterType(typeof(BMAddressList), 2);
            RegisterType(typeof(BMParameter), 3);
            RegisterType(typeof(BMInvoke), 4);
            RegisterType(typeof(AccelerationState), 5);
            RegisterType(typeof(TouchSet), 6);
            RegisterType(typeof(iPhone), 7);
            RegisterType(typeof(UnityDevice), 8);
            RegisterType(typeof(AckPacket), 9);
            RegisterType(typeof(Android), 10);
            RegisterType(typeof(PingMessage), 11);
            RegisterType(typeof(StringLiteral), 12);
            RegisterType(typeof(BMShake), 13);
            RegisterType(typeof(BMByteChunk), 14);
            RegisterType(typeof(PalmDevice), 16);
            RegisterType(typeof(BMRegistryInfo), 19);
            RegisterType(typeof(GyroState), 22); 
            RegisterType(typeof(OrientationState), 23); 
        }

        #endregion
        #region encoding map

        private static void RegisterEncodings()
        {
            // Keys match Type.Name of the CLR primitives, for example typeof(int).Name is Int32.
            RegisterEncoding("Int32", "i");
            RegisterEncoding("UInt32", "I");
            RegisterEncoding("Int16", "s");
            RegisterEncoding("Single", "f");
            RegisterEncoding("Double", "d");
            RegisterEncoding("String", "*");
            RegisterEncoding("Boolean", "B");
        }
       
        private static void RegisterEncoding(string t, string e)
        {
            // Both directions use Add, so registering a name or a code twice throws.
            typeToEncoding.Add(t, e);
            encodingToType.Add(e, t);
        }
      
        public static string GetEncodingForType(string t)
        {
            string encoding;
            if (typeToEncoding.TryGetValue(t, out encoding))
            {
                return encoding;
            }
            // Any unlisted name, such as Int64 or Byte, falls back to this code.
            return "@"; //unknown type
        }

        #endregion

        #region class mappings
        private static void RegisterClassMappings()
        { }
        #endregion

        public static short RegisterType(Type t)
        {
            while (idToType.ContainsKey(counter)) counter++;
            short id = counter++;
            typeToId.Add(t, id);
            idToType.Add(id, t);
            return id;
        }

        /// <summary>
        /// Doesn't move counter; the auto-ID overload avoids this ID by checking idToType. A
        /// duplicate type or ID throws from Add.
        /// </summary>
        public static short RegisterType(Type t, short id)
        {
            typeToId.Add(t, id);
            idToType.Add(id, t);
            return id;
        }

        public static Type GetType(short id)
        {
            Type t;
            // Returns null for an unregistered ID, so callers must check before using the type.
            if (idToType.TryGetValue(id, out t))
            {
                return t;
            }
            return null;
        }

        public static short GetId(Type t)
        {
            short id;
            if (typeToId.TryGetValue(t, out id))
            {
                return id;
            }
            // -1 marks an unregistered type; none of the IDs fixed in RegisterTypes is negative.
            return -1;
        }
    }
}
