using System;

namespace LanteDex.WordFrame.Install.IIS.V6 {
	
	/// <summary>
	/// Represents an exception that has occoured within the IIS management library.
	/// </summary>
	public class IisException : Exception {

		#region " Construction "

		/// <summary>
		/// Initializes a new instance of the <see cref="IisException"/> class.
		/// </summary>
		/// <param name="message">A message describing the exception.</param>
		public IisException(String message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="IisException"/> class.
		/// </summary>
		public IisException() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="IisException"/> class.
		/// </summary>
		/// <param name="message">A message describing the exception.</param>
		/// <param name="innerException">A <see cref="Exception"/> that denotes the inner
		/// exception of the current exception.</param>
		public IisException(String message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="IisException"/> class.
		/// </summary>
		/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected IisException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		#endregion
		
	} // IisException
}
