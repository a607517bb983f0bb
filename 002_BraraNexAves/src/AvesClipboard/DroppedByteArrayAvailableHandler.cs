namespace BraraNex.Aves.AvesClipboard
{
	/// <summary>
	/// Delegato per l'evento <c>DroppedByteArrayAvailable</c>: nome del file e suo contenuto
	/// </summary>
	public delegate void DroppedByteArrayAvailableHandler(object sender, string filename, byte[] bytes);
}
