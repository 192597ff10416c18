using UnityEngine;
using System.Collections;

/// <summary>
/// Shows a text in a colour, waits, fades it out and then removes its object.
/// </summary>
public class VanishingText : MonoBehaviour
{
	public void Init(string text, Color color, float timeTillVanish, float vanishTime)
	{
		TextMesh textMesh = GetComponent<TextMesh>();
		textMesh.text = text;
		// The copy keeps the fade from changing other text that shares the material.
		textMesh.renderer.material = new Material(textMesh.renderer.material);
		textMesh.renderer.material.color = color;
		StartCoroutine(Vanish(textMesh.renderer.material, timeTillVanish, vanishTime));
	}
	
	IEnumerator Vanish(Material material, float timeTillVanish, float vanishTime)
	{
		yield return new WaitForSeconds(timeTillVanish);
		
		Color color = material.color;
		float startAlpha = color.a;
		for(float time = 0; time < vanishTime; time += Time.deltaTime)
		{
			color.a = startAlpha * (1 - time / vanishTime);
			material.color = color;
			yield return null;
		}
		color.a = 0;
		material.color = color;
		
		Destroy(gameObject);
	}
}
