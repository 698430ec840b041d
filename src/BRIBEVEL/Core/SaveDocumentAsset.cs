using UnityEngine;

namespace BRIBEVEL.Core
{
    /// <summary>
    /// Serializable save document asset. Standard scriptable object
    /// that serializes the raw data of a save document. Similar to
    /// TextAssets, they can be set in the Unity inspector, and serialized
    /// into scenes or other scriptable objects. We expose a Document property
    /// so that the documents are exposed if they are as a field.
    /// </summary>
    public class SaveDocumentAsset : ScriptableObject
    {
        /// <summary>
        /// Gets or sets the document. Set is only available for
        /// testing purposes, but cannot be set in the asset inspector.
        /// </summary>
        /// <value>The document.</value>
        public SaveDocument Document
        {
            // Each get parses _data into a new document. Changes to the returned document are lost
            // unless it is assigned back through the setter.
            get
            {
                return SaveDocument.FromRawBytes(_data);
            }
            set
            {
                _data = value.ToRawBytes();
            }
        }

        [HideInInspector]
        public byte[] _data;
    }
}
