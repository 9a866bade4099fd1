/*
 * Carries one resource's identity, type, untyped payload and the display object created for it.
 */
using UnityEngine;

namespace BIT
{
    public class BITResource
    {
        public int id;
        public string name;
        public ResourceType type;
        public object data; 

        public IBITResourceObject obj;
    }
}
