/*
 * Shows one comment: setting comment stores the text and writes it to the comment label.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryComment : MonoBehaviour
{
	public Text textComment;
	public Text textInfo;

	private string _comment;

	public string comment
	{
		set
		{
			this._comment = value;
			this.textComment.text = this._comment;
		}
	}

	void Start()
	{}

	void Update()
	{}

}
