/*
 * Edits the color of this object's Renderer material, or of its Light when there is no Renderer.
 * SetRed, SetGreen and SetBlue each change one channel, and every pointer click sets a random
 * opaque color.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChangeColor : MonoBehaviour, IPointerClickHandler
{

	
	private void OnEnable()
	{
	}

	public void SetRed(float value)
	{
        OnValueChanged(value, 0);
	}

	public void SetGreen(float value)
	{
        OnValueChanged(value, 1);
	}

	public void SetBlue(float value)
	{
        OnValueChanged(value, 2);
	}

	/// <summary>
	/// Reads the current color, overwrites one channel (0 red, 1 green, 2 blue) with value and
	/// writes the color back. With neither component present, the white fallback is changed but
	/// never stored.
	/// </summary>
	public void OnValueChanged(float value, int channel)
	{
		Color c = Color.white;

		if (GetComponent<Renderer>() != null)
		{
			c = GetComponent<Renderer>().material.color;
		}
		else if (GetComponent<Light>() != null)
		{
			c = GetComponent<Light>().color;
		}


		c[channel] = value;
		if (GetComponent<Renderer>() != null)
		{
			GetComponent<Renderer>().material.color = c;
		}
		else if (GetComponent<Light>() != null)
		{
			GetComponent<Light>().color = c;
		}
	}

    public void OnPointerClick(PointerEventData data)
    {
        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().material.color = new Color(Random.value, Random.value, Random.value, 1f);
        }
        else if (GetComponent<Light>() != null)
        {
            GetComponent<Light>().color = new Color(Random.value, Random.value, Random.value, 1f);
        }
    }

}
