/*
 * Animates fire by loading its texture frames from a Resources folder when the component starts.
 */
using UnityEngine;

public class FireFx : TextureSequence {
	
	private const string TextureSequenceFolderLocation = "Environment/FX/Fire/Sequence/";
	
	private void Start(){
		Initialize(TextureSequenceFolderLocation);		
	}
}
