/*
 * Defines an exception hierarchy rooted at AXException, which derives from ApplicationException,
 * so a single catch of AXException also handles its three subtypes. AXTokenException carries an
 * integer index and AXSequenceException carries two Expression objects, all fixed at construction
 * and exposed through read-only properties. AXParenException adds nothing to the base. Every
 * constructor and getter is marked NoInlining, so the JIT keeps each one as its own frame in stack
 * traces.
 */
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Belsarel.Utilities.AXLibrary
{
    /// <summary>
    /// Base type for the subtypes below; its four constructors match the standard exception
    /// constructor set and only forward to ApplicationException.
    /// </summary>
    public class AXException : System.ApplicationException
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXException()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXException(string message) : base(message)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Adds an integer index to the exception, supplied as the first argument of every constructor.
    /// </summary>
    public class AXTokenException : AXException
    {
        private int _index;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXTokenException(int index)
        {
            _index = index;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXTokenException(int index, string message) : base(message)
        {
            _index = index;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXTokenException(int index, string message, System.Exception innerException) : base(message, innerException)
        {
            _index = index;
        }

        /// <summary>
        /// The index comes from the separate argument, not from the serialized data; info and
        /// context are only forwarded to the base.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXTokenException(int index, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _index = index;
        }

        /// <summary>
        /// Returns the index exactly as the constructor received it; nothing checks its range.
        /// </summary>
        public int Index { [MethodImpl(MethodImplOptions.NoInlining)] get { return _index; } }
    }

    /// <summary>
    /// Marker subtype with no extra state, letting callers catch this case apart from other
    /// AXException types.
    /// </summary>
    public class AXParenException : AXException
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXParenException()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXParenException(string message) : base(message)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXParenException(string message, System.Exception innerException) : base(message, innerException)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXParenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Records a pair of Expression objects; each constructor stores both arguments as given,
    /// including null.
    /// </summary>
    public class AXSequenceException : AXException
    {
        private Expression _first = null;
        private Expression _second = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXSequenceException(Expression first, Expression second)
        {
            _first = first;
            _second = second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXSequenceException(Expression first, Expression second, string message) : base(message)
        {
            _first = first;
            _second = second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXSequenceException(Expression first, Expression second, string message, System.Exception innerException) : base(message, innerException)
        {
            _first = first;
            _second = second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AXSequenceException(Expression first, Expression second, SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _first = first;
            _second = second;
        }

        /// <summary>
        /// FirstExpression and SecondExpression return the first and second constructor arguments
        /// respectively.
        /// </summary>
        public Expression FirstExpression { [MethodImpl(MethodImplOptions.NoInlining)] get { return _first; } }
        public Expression SecondExpression { [MethodImpl(MethodImplOptions.NoInlining)] get { return _second; } }
    }
}
