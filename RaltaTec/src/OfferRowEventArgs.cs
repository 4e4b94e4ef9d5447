using System;


namespace RaltaTec
{
  /// <summary>
  /// Event arguments for offer row events
  /// </summary>
  public class OfferRowEventArgs : EventArgs
  {
    public OfferRowEventArgs()
      : base()
    { Row = null; Result = false; }
    public OfferRowEventArgs(IOfferRow offerRow)
      : base()
    { Row = offerRow; Result = false; }
    public IOfferRow Row { get; set; }
    public bool Result { get; set; }
  }
}
