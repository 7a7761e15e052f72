using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace rageUsefulCSharpToolClasses
{
#region Class Definitions

    /// <summary>
    /// Serializable class to hold the data for a list of objects.  
    /// It implements IList in order to provide the framework for where elements could be changed or removed.
    /// </summary>
    [Serializable]
    public class rageSerializableList<T> : IRageClonableObject, ICloneable, IList<T>
    {
        /// <summary>
        /// Flag determining whether or not the object can be changed.
        /// </summary>
        private bool m_isReadOnly;

        /// <summary>
        /// The list of items.
        /// </summary>
        private List<T> m_collection = new List<T>();

        /// <summary>
        /// For my sanity, default to the collection being read/write.
        /// </summary>
        public rageSerializableList()
        {
            // Call the reset method.
            this.Reset();
        }

        /// <summary>
        /// Default constructor to copy another collection.
        /// </summary>
        public rageSerializableList(IEnumerable<T> collection)
        {
            // Add the items to this object at the same time.
            this.AddRange(collection);
        }

        /// <summary>
        /// Create this object with a predetermined capacity.
        /// </summary>
        /// <param name="capacity">
        /// The initial capacity for the collection.
        /// </param>
        public rageSerializableList(int capacity) 
        {
            // Make sure the capacity is well-formed.
            if(capacity < 0) throw(new ArgumentOutOfRangeException("The capacity is less than zero."));

            // Set the capacity.
            m_collection.Capacity = capacity;
        }

        #region IList Explicit Implementation

        /// <summary>
        /// Get or set the item at the specified index.
        /// </summary>
        /// <param name="index">
        /// The index of the item to get or set.
        /// </param>
        /// <returns>
        /// The object stored at the specified index.
        /// </returns>
        [XmlIgnore]
        public T this[int index]
        {
            /// <summary>
            /// Return the object at the specified index.
            /// </summary>
            /// <param name="index">
            /// The zero-based index of the object to access.
            /// </param>
            /// <returns>
            /// The object stored at the specified index.
            /// </returns>
            /// <remarks>
            /// If the object is read-only, it is still possible to return the element.
            /// </remarks>
            get
            {
                // Make sure index is well-formed.
                if(index < 0 || index >= m_collection.Count) throw(new ArgumentOutOfRangeException());

                // Return the element.
                return(m_collection[index]);
            }

            /// <summary>
            /// Set the object at the specified index.
            /// </summary>
            /// <param name="value">
            /// The new value for the object.
            /// </param>
            set
            {
                // Error if this collection is read-only.
                if(this.IsReadOnly) throw(new NotSupportedException("The list is read-only."));

                // Make sure index is well-formed.
                if(index < 0 || index >= m_collection.Count) throw(new ArgumentOutOfRangeException());

                // The index was checked just above, so this assignment never grows the list;
                // appending goes through Add or Insert.
                m_collection[index] = value;
            }
        }

        /// <summary>
        /// Determine the index of a specific value, if it exists.
        /// </summary>
        /// <param name="item">
        /// The object to search for, using EqualityCompare.
        /// </param>
        /// <returns>
        /// returns -1 if the object does not exist.
        /// </returns>
        public int IndexOf(T item)
        {
            // Uses the default equality comparer for T, so reference types match only if their
            // Equals says so; returns -1 when absent or when the list is empty.
            return(m_collection.IndexOf(item));
        }

        /// <summary>
        /// Inserts an item to the IList at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which value should be inserted.
        /// </param>
        /// <param name="item">
        /// The value to insert into the IList.
        /// </param>
        public void Insert(int index, T item)
        {
            // Err if this is read-only.
            if (this.IsReadOnly) throw new NotSupportedException("List is read-only.");

            // Make sure the specified index is not outside the range of existing allowed indexes.
            if(index < 0 || index > m_collection.Count)
            {
                // Index equal to Count is allowed and appends at the end; only values below zero
                // or above Count reach this throw.
                throw(new ArgumentOutOfRangeException("Index is out of range."));
            }

            // Later items shift up by one, so indexes held by callers past this point become
            // stale.
            m_collection.Insert(index, item);
        }

        /// <summary>
        /// Removes the IList item at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index of the item to remove.
        /// </param>
        public void RemoveAt(int index)
        {
            // Error if the collection is not valid.
            if (this.IsReadOnly) throw new NotSupportedException("List is read-only.");

            // Make sure the index is well-formed.
            if(index < 0 || index >= m_collection.Count)
            {
                // Unlike Insert, an index equal to Count is rejected here because there is no
                // element there to remove.
                throw(new ArgumentOutOfRangeException("Index is out of range."));
            }

            // Later items shift down by one; an enumerator in use keeps its own index and will
            // skip the next item.
            m_collection.RemoveAt(index);
        }

        #endregion

        #region ICollection Explicit Implementation

        /// <summary>
        /// Gets the number of elements actually contained in the IList collection.
        /// </summary>
        [XmlIgnore]
        public int Count
        {
            // Reads the inner list directly, so it stays correct even when the list is read-only.
            get { return(m_collection.Count); }
        }

        /// <summary>
        /// Gets a value indicating whether the IList collection is read-only.
        /// </summary>
        [XmlIgnore]
        public bool IsReadOnly
        {
            // No member of this class sets m_isReadOnly, so every list starts and stays read/write
            // unless a subclass changes the field.
            get { return(m_isReadOnly); }
        }

        /// <summary>
        /// Adds an item to the IList.
        /// </summary>
        /// <param name="item">The object to add to the IList.</param>
        public void Add(T item)
        {
            // Error if the list is read-only.
            if (this.IsReadOnly) throw new NotSupportedException("List is read-only.");

            // Duplicates and nulls are both accepted; nothing checks for either.
            m_collection.Add(item);
        }

        /// <summary>
        /// Removes all items from the IList.
        /// </summary>
        public void Clear()
        {
            // Error if the list is read-only.
            if (this.IsReadOnly) throw new NotSupportedException("List is read-only.");

            // Capacity is kept after clearing, so a list built with a large capacity keeps its
            // memory.
            m_collection.Clear();
        }

        /// <summary>
        /// Determines whether the IList contains a specific value.
        /// </summary>
        /// <param name="item">
        /// The item to search for in the IList.
        /// </param>
        /// <returns>
        /// true if the item is found in the IList, false otherwise.
        /// </returns>
        public bool Contains(T item)
        {
            // Same equality rule as IndexOf; null can be searched for when T allows it.
            return(m_collection.Contains(item));
        }

        /// <summary>
        /// Copies the elements of this list to an Array, starting at a particular Array index.
        /// </summary>
        /// <param name="array">
        /// The one-dimensional Array that is the destination of the elements copied from this list. The Array must have zero-based indexing.
        /// </param>
        /// <param name="arrayIndex">
        /// The zero-based index in Array at which copying begins.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Make sure the array index and the array are well-formed.
            if(array == null) throw(new ArgumentNullException("The array is null."));
            
            // arrayIndex equal to array.Length is allowed so an empty list can copy into a full
            // array without error.
            if(arrayIndex < 0 || arrayIndex > array.Length)
            {
                throw(new ArgumentOutOfRangeException("The index is out of range."));
            }

            // Checks room for every element up front; for example a 5-slot array with arrayIndex 3
            // holds only 2 items, so a 3-item list fails here before anything is copied.
            if(array.Length - arrayIndex < m_collection.Count)
            {
                throw(new ArgumentException("Array cannot hold all values."));
            }

            // Copy the elements to the specified array.
            m_collection.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the first occurrence of a specific value in the IList.
        /// </summary>
        /// <param name="item">
        /// The value to remove from the IList.
        /// </param>
        /// <returns>
        /// True if the first occurrence is removed, false if there is no matching item in the list.
        /// </returns>
        public bool Remove(T item)
        {
            // Error if the collection is read-only.
            if (this.IsReadOnly) throw new NotSupportedException("The list is read-only.");

            // Remove the item.
            bool bRemoved = m_collection.Remove(item);

            // Return whether the item was successfully removed.
            return(bRemoved);
        }
        #endregion

        #region IEnumerable Explicit Implementation

        /// <summary>
        /// Returns the custom enumerator, which reads through the indexer, so each step is bounds
        /// checked against the current Count.
        /// </summary>
        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return(new rageSerializableListEnumerator<T>(this));
        }

        /// <summary>
        /// Non-generic path shares the same enumerator so foreach over either interface behaves the
        /// same.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return(new rageSerializableListEnumerator<T>(this));
        }

        #endregion

        #region Generic Object Overrides

        /// <summary>
        /// Determine whether an object is equivalent to this one
        /// </summary>
        /// <param name="obj">
        /// Object to perform the comparison with
        /// </param>
        /// <returns>
        /// true if the value of the specified object is equivalent
        /// </returns>
        public override bool Equals(object obj)
        {
            // A null argument is never equal, which keeps the later type test from running on
            // nothing.
            if (obj == null) return false;

            // Ooh, a speedup!
            if(base.Equals(obj)) return (true);

            // A different element type or an unrelated object is never equal, even with matching
            // contents.
            if (!(obj is rageSerializableList<T>)) return(false);

            // Hands off to the typed overload, which compares element by element.
            return Equals(obj as rageSerializableList<T>);
        }

        /// <summary>
        /// Keeps the identity hash, so two lists that Equals calls equal can still give different
        /// hash codes; do not use these lists as keys when content equality matters.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region IRageClonableObject Interface Functions

        /// <summary>
        /// Clone the object
        /// </summary>
        /// <returns>
        /// The new copy of this object
        /// </returns>
        public virtual object Clone()
        {
            // Built through the parameterless constructor so the copy starts empty before CopyFrom
            // fills it.
            rageSerializableList<T> clone = new rageSerializableList<T>();

            // Elements are copied into the new list one by one; the element objects themselves are
            // shared, not duplicated.
            clone.CopyFrom(this);

            // Returned as object to satisfy ICloneable; callers must cast back to the list type.
            return (clone);
        }

        /// <summary>
        /// Copy the data from an existing object
        /// </summary>
        /// <param name="other">
        /// The object to copy from
        /// </param>
        public virtual void CopyFrom(IRageClonableObject other)
        {
            // Do nothing if passed a null object
            if (other == null) return;

            // Check pointers first
            if (base.Equals(other)) return;

            // Check that other is the correct type
            if (other is rageSerializableList<T>) this.CopyFrom(other as rageSerializableList<T>);
        }

        /// <summary>
        /// Reset the object
        /// </summary>
        public virtual void Reset()
        {
            // Clear the items from this list collection.
            this.Clear();
        }

        #endregion

        #region Typed Functions

        /// <summary>
        /// Copy the data from an existing object
        /// </summary>
        /// <param name="other">
        /// The object to copy from
        /// </param>
        public void CopyFrom(rageSerializableList<T> other)
        {
            // Do nothing if passed a null object
            if (other == null) return;

            // Check pointers first
            if (base.Equals(other)) return;

            // Clear comes first so a copy replaces the old contents instead of appending to them.
            this.Clear();

            // AddRange goes through Add, so a read-only target throws here after it has already
            // been cleared.
            this.AddRange(other);
        }

        /// <summary>
        /// Determine whether an object is equivalent to this one
        /// </summary>
        /// <param name="other">
        /// Object to perform the comparison with
        /// </param>
        /// <returns>
        /// true if the values of the two objects are equivalent
        /// </returns>
        public bool Equals(rageSerializableList<T> other)
        {
            // Do nothing if passed a null object
            if (other == null) return (false);

            // Check pointers first
            if (base.Equals((object)other as rageSerializableObject)) return (true);

            // Make sure the items in the collection are the same size
            if (this.Count != other.Count) return false;

            // Compare each element in the collection
            for (int i = 0; i < this.Count; i++)
            {
                // Compare nulls
                if ((this[i] == null) && (other[i] != null)) return false;
                else if ((this[i] != null) && (other[i] == null)) return false;

                // Compare the elements

                if ((this[i] != null) && !this[i].Equals(other[i])) return false;
            }

            // Reached only when counts match and every pair compared equal in order; two empty
            // lists are equal.
            return (true);
        }

        /// <summary>
        /// Add a collection of items to the current collection.
        /// </summary>
        /// <param name="collection">
        /// The collection of items to add to the list.
        /// </param>
        public void AddRange(IEnumerable<T> collection)
        {
            // Make sure the input argument is not null.
            if(collection == null) throw(new ArgumentNullException("The collection is null."));

            // Add each item in the collection to this collection.
            foreach(T item in collection) 
            {
                // Each item goes through Add, so the read-only check runs once per item and the
                // items keep their source order.
                this.Add(item);
            }
        }

        #endregion
    }

    /// <summary>
    /// Class to iterate over the rageSerializableList.
    /// </summary>
    public class rageSerializableListEnumerator<T> : IEnumerator<T>
    {
        /// <summary>
        /// The list to hold the data.
        /// </summary>
        private rageSerializableList<T> m_list;
        
        /// <summary>
        /// The index used to hold the data to the next item.
        /// </summary>
        private int m_index = -1;

        /// <summary>
        /// Create this class based on the collection of data.
        /// </summary>
        /// <param name="collection">
        /// The collection to iterate over.
        /// </param>
        public rageSerializableListEnumerator(rageSerializableList<T> collection)
        {
            // Keeps a reference to the live list rather than a snapshot, so changes made while
            // iterating show through.
            m_list = collection;
        }

        /// <summary>
        /// Get a handle to the item at the current iterator.
        /// </summary>
        object IEnumerator.Current 
        {
            // Before the first MoveNext the index is -1 and this returns the default value rather
            // than throwing.
            get
            {
                // Returns default(T) here, which is null for reference types and zero or false for
                // value types.
                if (m_index == -1) return (default(T));
                // After MoveNext has returned false this index equals Count and the indexer
                // throws.
                return(m_list[m_index]);
            }
        }

        /// <summary>
        /// Get a handle to the item at the current iterator.
        /// </summary>
        T IEnumerator<T>.Current
        {
            // Same rules as the non-generic Current: default before the first move, throw past the
            // end.
            get 
            {
                // Before the first move there is no element, so the default value stands in.
                if (m_index == -1) return(default(T));
                // Goes through the bounds-checked indexer.
                return (m_list[m_index]);
            }
        }

        /// <summary>
        /// Holds nothing that needs releasing, so this does nothing.
        /// </summary>
        public void Dispose() 
        {}

        /// <summary>
        /// Move to the next item in the collection.
        /// </summary>
        /// <returns>
        /// True if there was another item in the collection.
        /// </returns>
        public bool MoveNext()
        {
            // Move the index to the next item.
            m_index++;

            // Determine if the index is past the end of the collection.
            return(m_index < m_list.Count);
        }

        /// <summary>
        /// Reset the index to the beginning of the collection.
        /// </summary>
        public void Reset()
        {
            // Returns to the position before the first element; the next MoveNext lands on index
            // 0.
            m_index = -1;
        }
    }

    /// <summary>
    /// Serializable class to hold the data for a collection of booleans.
    /// </summary>
    [Serializable]
    public class rageSerializableBooleanCollection : rageSerializableList<bool>
    {
        #region ICloneable Interface Implementation

        /// <summary>
        /// Clone a new boolean collection object.
        /// </summary>
        /// <returns>
        /// A duplicate of this object.
        /// </returns>
        public override object Clone()
        {
            // Creates the derived type so a clone of a boolean collection is still a boolean
            // collection and not the generic base.
            rageSerializableBooleanCollection clone = new rageSerializableBooleanCollection();
            
            // Binds to the typed CopyFrom because the argument is statically a
            // rageSerializableList<bool>.
            clone.CopyFrom(this);
            
            // Returned as object to match the base signature.
            return (clone);
        }

        #endregion
    }

    /// <summary>
    /// Serializable class to hold the data for a collection of decimals.
    /// </summary>
    [Serializable]
    public class rageSerializableDecimalCollection : rageSerializableList<decimal>
    {
        #region ICloneable Interface Implementation

        /// <summary>
        /// Clone a new decimal collection object.
        /// </summary>
        /// <returns>
        /// A duplicate of this object.
        /// </returns>
        public override object Clone()
        {
            // Creates the derived type so the clone keeps its decimal collection type.
            rageSerializableDecimalCollection clone = new rageSerializableDecimalCollection();
            
            // Copies the elements; decimals are value types, so the clone shares no state with
            // this list.
            clone.CopyFrom(this);
            
            // Returned as object to match the base signature.
            return (clone);
        }

        #endregion
    }

    /// <summary>
    /// Serializable class to hold the data for a collection of floats.
    /// </summary>
    [Serializable]
    public class rageSerializableFloatCollection : rageSerializableList<float>
    {
        #region ICloneable Interface Implementation

        /// <summary>
        /// Clone a new float collection object.
        /// </summary>
        /// <returns>
        /// A duplicate of this object.
        /// </returns>
        public override object Clone()
        {
            // Creates the derived type so the clone keeps its float collection type.
            rageSerializableFloatCollection clone = new rageSerializableFloatCollection();
            
            // Copies the elements; floats are value types, so the clone shares no state with this
            // list.
            clone.CopyFrom(this);
            
            // Returned as object to match the base signature.
            return (clone);
        }

        #endregion
    }

    /// <summary>
    /// Serializable class to hold the data for a collection of integers.
    /// </summary>
    [Serializable]
    public class rageSerializableIntegerCollection : rageSerializableList<int>
    {
        #region ICloneable Interface Implementation

        /// <summary>
        /// Clone a new int collection object.
        /// </summary>
        /// <returns>
        /// A duplicate of this object.
        /// </returns>
        public override object Clone()
        {
            // Creates the derived type so the clone keeps its integer collection type.
            rageSerializableIntegerCollection clone = new rageSerializableIntegerCollection();
            
            // Copies the elements; ints are value types, so the clone shares no state with this
            // list.
            clone.CopyFrom(this);
            
            // Returned as object to match the base signature.
            return (clone);
        }

        #endregion
    }

    /// <summary>
    /// Serializable class to hold the data for a collection of strings.
    /// </summary>
    [Serializable]
    public class rageSerializableStringCollection : rageSerializableList<string>
    {
        #region ICloneable Interface Implementation

        /// <summary>
        /// Clone a new string collection object.
        /// </summary>
        /// <returns>
        /// A duplicate of this object.
        /// </returns>
        public override object Clone()
        {
            // Creates the derived type so the clone keeps its string collection type.
            rageSerializableStringCollection clone = new rageSerializableStringCollection();
            
            // The clone holds the same string references; strings are immutable, so sharing them
            // does no harm.
            clone.CopyFrom(this);
            
            // Returned as object to match the base signature.
            return (clone);
        }
        #endregion
    }
#endregion
}
