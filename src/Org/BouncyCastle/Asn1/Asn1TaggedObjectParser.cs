namespace Org.BouncyCastle.Asn1
{
	/// <summary>
	/// A basic parser for a tagged object.
    /// It can be converted into an another type of <see cref="IAsn1Convertible"/>
    /// using one of the getObjectParser method.
	/// </summary>
	public interface Asn1TaggedObjectParser
		: IAsn1Convertible
	{
		/// <summary>
		/// This is the tag number of this object. GetObjectParser takes the tag value expected for
		/// the contents and whether the object is explicitly tagged; per its remarks, an implicit
		/// tag is read as belonging to the universal class.
		/// </summary>
		int TagNo { get; }

        /// <summary>
        /// Return an object parser for the contents of this tagged object.
        /// </summary>
        /// <remarks>Has no effect on an explicitly tagged object (apart from the parsing test).</remarks>
        /// <remarks>
        /// If the tagging is implicit, the tag is considered to belong to the universal class.
        /// <br/>
        /// An implicitly tagged object is effectively still holding an untagged object with the tag number replaced -
        /// as such, we don't consider it to be constructed or not, but we accept the most likely outcome of the parse.
        /// </remarks>
        /// <param name="tag">The tag value we are expecting for the object.</param>
        /// <param name="isExplicit">True if the tagged object is marked as explicitly tagged.</param>
        /// <returns>An IAsn1Convertible representation of the underlying object.</returns>
        /// <exception cref="Asn1Exception">If the tagged object cannot be converted appropriately.</exception>
        IAsn1Convertible GetObjectParser(int tag, bool isExplicit);
	}
}
