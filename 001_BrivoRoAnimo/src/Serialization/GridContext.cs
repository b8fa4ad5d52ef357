/*
 * Holds the grid being read plus a queue of reference members whose GridObject values are not set
 * while the JSON is read, because the objects they name may not have been read yet. AddReference
 * queues a member with one instance id or an ordered array of them. After population,
 * ApplyReferences looks each id up in the grid and writes the object or list into the member.
 * VoxelGridConverter creates one context per read or write.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BrivoRo.Animo.Tools;

namespace BrivoRo.Animo.Serialization
{
    internal class GridContext
    {
        public VoxelGrid Grid { get; }
        
        private List<Reference> PendingReferences { get; } = new List<Reference>();

        public GridContext(VoxelGrid grid) => Grid = grid;
        
        public void ApplyReferences()
        {
            foreach (var reference in PendingReferences)
            {
                // An entry made from a Guid array fills a list; a single Guid becomes the object
                // that Grid.GetObjectById returns for it.
                object refData = reference.GuidList != null ? GetObjList(reference) : Grid.GetObjectById(reference.Guid);
                switch (reference.Member)
                {
                    case PropertyInfo propertyInfo:
                        // Properties without a setter are skipped silently; fields are always
                        // written.
                        if(propertyInfo.CanWrite) propertyInfo.SetValue(reference.Target, refData);
                        break;
                    case FieldInfo fieldInfo:
                        fieldInfo.SetValue(reference.Target, refData);
                        break;
                    default:
                        AnimoLogger.LogError($"Unsupported reference {reference.Member}");
                        break;
                }
            }
            // Emptied afterwards so a second call does not write the same entries again.
            PendingReferences.Clear();
        }

        /// <summary>
        /// Builds the value for a list reference, reusing the list already in the member when there
        /// is one, so the owner keeps the same list instance.
        /// </summary>
        private object GetObjList(Reference reference)
        {
            Type memberType;
            IList<GridObject> objList;
            
            switch (reference.Member)
            {
                case PropertyInfo propertyInfo:
                    objList = propertyInfo.CanRead ? propertyInfo.GetValue(reference.Target) as IList<GridObject> : null;
                    memberType = propertyInfo.PropertyType;
                    break;
                case FieldInfo fieldInfo:
                    objList = fieldInfo.GetValue(reference.Target) as IList<GridObject>;
                    memberType = fieldInfo.FieldType;
                    break;
                default:
                    throw new NotSupportedException();
            }
            
            if(objList == null) //The list is null. We'll construct a new one.
                objList = Activator.CreateInstance(memberType) as IList<GridObject>;

            if(objList == null) //Could not construct a list. 
                throw new NotSupportedException();
            objList.Clear(); //The list was not null, clear it.

            foreach (Guid guid in reference.GuidList) //Add our guids sequentially and return the list.
            {
                // Ids are added in array order, one entry per id, so the rebuilt list keeps the
                // saved order and count.
                GridObject obj = Grid.GetObjectById(guid);
                objList.Add(obj);
            }
            return objList;
        }
        
        /// <summary>
        /// Both overloads only queue; nothing is looked up until ApplyReferences runs.
        /// </summary>
        public void AddReference(Guid guid, MemberInfo member, object target)
            => PendingReferences.Add(new Reference{Guid = guid, Member = member, Target = target});

        public void AddReference(Guid[] guidList, MemberInfo member, object target)
            => PendingReferences.Add(new Reference { GuidList = guidList, Member = member, Target = target });
        /// <summary>
        /// GuidList is left null for single references, which is how ApplyReferences tells the two
        /// kinds of entry apart.
        /// </summary>
        private struct Reference
        {
            public Guid Guid;
            public MemberInfo Member;
            public Guid[] GuidList;
            public object Target;
        }
    }
}
