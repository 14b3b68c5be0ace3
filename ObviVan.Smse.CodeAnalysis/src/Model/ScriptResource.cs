/*
 * Pairs an integer Id with a Resource string and gives the pair value semantics, since equality,
 * hashing and ordering all use these two properties. Deriving from MarshalByRefObject lets remote
 * callers reach it by reference.
 */
using System;
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis.Model{
    [Serializable]
    public class ScriptResource : MarshalByRefObject, IScriptResource{

        #region Constructors

        public ScriptResource() { }

        public ScriptResource(int id, string resource){
            Id = id;
            Resource = resource;
        }

        #endregion

        #region Properties

        public int Id { get; set; }
        public string Resource { get; set; }

        #endregion

        #region Overloaded Operators

        /// <summary>
        /// Null on the left equals only null; otherwise the instance Equals decides, so two
        /// distinct objects with the same Id and Resource compare equal.
        /// </summary>
        public static bool operator ==(ScriptResource lhs, IScriptResource rhs){
            if (!ReferenceEquals(lhs, null))
                return lhs.Equals(rhs);
            return rhs == null;
        }

        public static bool operator !=(ScriptResource lhs, IScriptResource rhs){
            return !(lhs == rhs);
        }

        #endregion

        #region Implementation of IEquatable

        public override bool Equals(object obj){
            // The cast selects the IScriptResource overload, and a null or non-ScriptResource
            // argument becomes null and yields false.
            return Equals(obj as ScriptResource);
        }

        public override int GetHashCode(){
            // Mixes the runtime type name into the hash of Id and Resource, so equal values of the
            // same class always hash alike.
            var hashCode = GetType().ToString().GetHashCode();
            hashCode ^= Id.GetHashCode();
            hashCode ^= Resource != null ? Resource.GetHashCode() : 0.GetHashCode();
            return hashCode;
        }

        public override string ToString(){
            return $"({Id}) {Resource ?? "null"}";
        }

        #endregion

        #region Implementation of IComparable<in IScriptResource>

        /// <summary>
        /// Orders by Resource, a null Resource first, and by Id only when both Resources are null.
        /// A null other throws.
        /// </summary>
        public int CompareTo(IScriptResource other){
            return Resource != null || other.Resource != null ? string.Compare(Resource, other.Resource) : Id.CompareTo(other.Id);
        }

        #endregion
        
        #region Implementation of IEquatable<IScriptResource>

        public bool Equals(IScriptResource other){
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Resource is compared ordinally and case-sensitively, and two null Resources count as
            // equal.
            return Id == other.Id && string.Equals(Resource, other.Resource);
        }

        #endregion
    }
}
