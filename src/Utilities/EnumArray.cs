/*
 * A fixed-size array indexed by a key type: the convert function given to the constructor maps
 * each key to a slot, so size must exceed every index it returns.
 */
using System;

namespace Utilities
{
    public class EnumArray<T, E>
    {
        private T[] _array;
        private Func<E, int> _convert;


        public EnumArray(int size, System.Func<E, int> convert)
        {
            _array = new T[size];
            _convert = convert;
        }

        public T this[E index]
        {
            get
            {
                return _array[_convert(index)];
            }
            set
            {
                _array[_convert(index)] = value;
            }
        }
    }    
}
