/*
 * Holds exactly seven string lists addressed by ETranslationLocation behind the IList interface.
 * The slots are created in the constructor. They can be read or replaced by integer position, by
 * enum value or by the value's name, but never added or removed, so Count stays 7. Out-of-range
 * lookups return null, and out-of-range writes are ignored instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using ObviVan.Smse.Interface;

namespace ObviVan.Smse.CodeAnalysis{
    public class TranslationsList : MarshalByRefObject, ITranslationList{
        private readonly IList<IList<string>> _list;

        public TranslationsList(){
            _list = new List<IList<string>>(7){new List<string>(), new List<string>(), new List<string>(),
                new List<string>(), new List<string>(), new List<string>(), new List<string>()};
        }

        #region Implementation of IList<T>

        public int Count => _list.Count;
        /// <summary>
        /// Reports the inner List's flag, which is false even though the size-changing members
        /// throw.
        /// </summary>
        public bool IsReadOnly => _list.IsReadOnly;

        public IList<string> this[int index]{
            get{
                if (index >= 0 && index < _list.Count)
                    return _list[index];
                return null;
            }
            set{
                if (index >= 0 && index < _list.Count)
                    _list[index] = value;
            }
        }

        /// <summary>
        /// Enum values are one-based and slots are zero-based: value 1 maps to slot 0 and 7 to slot
        /// 6, while 0 or 8 gives null on read and no change on write.
        /// </summary>
        public IList<string> this[ETranslationLocation type]{
            get{
                if ((int) type - 1 >= 0 && (int) type - 1 < _list.Count)
                    return _list[(int) type - 1];
                return null;
            }
            set{
                if ((int) type - 1 >= 0 && (int) type - 1 < _list.Count)
                    _list[(int) type - 1] = value;
            }
        }

        public IList<string> this[string type]{
            get{
                // Parsing ignores case and also accepts numeric text, so "3" reads slot 2 through
                // the enum indexer; unparsable text reads null and writes nothing.
                if (Enum.TryParse(type, true, out ETranslationLocation collection))
                    return this[collection];
                return null;
            }
            set{
                if (Enum.TryParse(type, true, out ETranslationLocation collection))
                    this[collection] = value;
            }
        }

        /// <summary>
        /// Adding would change the fixed size, so it throws; Clear, Remove and RemoveAt throw for
        /// the same reason.
        /// </summary>
        public void Add(IList<string> item){
            throw new NotSupportedException(
                "WordCollections type does not offer manipulation of the internal list as the collection is of a pre-defined size. To manipulate the individual Color collections, use the indexer.");
        }

        public void Clear(){
            throw new NotSupportedException(
                "WordCollections type does not offer manipulation of the internal list as the collection is of a pre-defined size. To manipulate the individual Color collections, use the indexer.");
        }

        public bool Contains(IList<string> item){
            return _list.Contains(item);
        }

        public void CopyTo(IList<string>[] array, int arrayIndex){
            _list.CopyTo(array, arrayIndex);
        }

        public string Get(ETranslationLocation location, int index){
            // An out-of-range location yields a null slot here, and that null is passed to the
            // TryGet extension.
            return this[location].TryGet(index);
        }

        public IEnumerator<IList<string>> GetEnumerator(){
            return _list.GetEnumerator();
        }

        public int IndexOf(IList<string> item){
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Size is fixed, so inserting at a valid index sets that slot; out-of-range indexes are
        /// ignored.
        /// </summary>
        public void Insert(int index, IList<string> item){
            if (index >= 0 && index < _list.Count) _list[index] = item;
        }

        public void Insert(ETranslationLocation location, IList<string> item){
            // Applies the same one-based offset as the enum indexer, so location 1 replaces slot
            // 0.
            Insert((int) location - 1, item);
        }


        public void Insert(string collection, IList<string> item){
        }

        public bool Remove(IList<string> item){
            throw new NotSupportedException(
                "WordCollections type does not offer manipulation of the internal list as the collection is of a pre-defined size. To manipulate the individual Color collections, use the indexer.");
        }

        public void RemoveAt(int index){
            throw new NotSupportedException(
                "WordCollections type does not offer manipulation of the internal list as the collection is of a pre-defined size. To manipulate the individual Color collections, use the indexer.");
        }

        #endregion Implementation of IList<T>

        #region Implementation of IEnumerable

        /// <summary>
        /// Non-generic enumeration reuses the generic enumerator over the seven slots.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
            return GetEnumerator();
        }

        #endregion
    }
}
