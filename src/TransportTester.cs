/*
 * Previews TransportImageData assets on the child TransportImage, in the editor as well as in play
 * mode. It loads every asset from the "Transport Placements" resources folder on first need.
 * Context-menu commands step to the previous or next entry through GetRepeating or pick one at
 * random, and Update re-applies the selected data every frame. In play mode OnEnable selects the
 * entry whose sprite matches the image already shown.
 */
using UnityEngine;

using GameResources.MapData;
using GameViews;
using GameViews.Cloud;

[ExecuteInEditMode]
public class TransportTester : MonoBehaviour
{
  private TransportImage transport;
  private TransportImageData[] transports;

  public TransportImageData transportData;

  /// <summary>
  /// Finds the child each time but loads the assets only while the array is null or empty.
  /// </summary>
  void CheckData()
  {
    transport = GetComponentInChildren< TransportImage >();
    if ( transports.IsNullOrEmpty() )
    {
      GetTransports();
    }
  }

  void Start()
  {
  }

  void OnEnable()
  {
    CheckData();

    if ( Application.isPlaying )
    {
      transportData = FindTransportFromCurrentImage();
    }
  }

  TransportImageData FindTransportFromCurrentImage()
  {
    // No sprite yields null, so Update applies nothing until an entry is chosen.
    if ( transport._transportImage.sprite == null ) return null;

    foreach ( TransportImageData transportData in transports )
    {
      if ( transportData.sprite == transport._transportImage.sprite )
      {
        return transportData;
      }
    }

    return null;
  }

  [ContextMenu( "Get Previous Transport" )]
  public void GetPreviousTransport()
  {
    CheckData();

    int index = transports.FindIndex( transportData );
    // The current entry's index, minus or plus one, is passed to GetRepeating.
    transportData = transports.GetRepeating( index - 1 );
    UpdateTransport( transportData );
  }

  [ContextMenu( "Get Next Transport" )]
  public void GetNextTransport()
  {
    CheckData();

    int index = transports.FindIndex( transportData );
    transportData = transports.GetRepeating( index + 1 );
    UpdateTransport( transportData );
  }

  [ContextMenu( "Get Random Transport" )]
  public void GetRandomTransport()
  {
    CheckData();

    transportData = transports.GetRandomItem();
    UpdateTransport( transportData );
  }

  void Update()
  {
    if ( transportData != null )
    {
      // Re-applied every frame, edit mode included, so changes to the selected data show without
      // any further action.
      UpdateTransport( transportData );
    }
  }

  void UpdateTransport( TransportImageData _transportData )
  {
    transport.SetImage( _transportData );
  }

  void GetTransports()
  {
    transports = Resources.LoadAll< TransportImageData >( "Transport Placements" );
  }
}
