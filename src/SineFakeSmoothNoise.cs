using UnityEngine;

public static class SineFakeSmoothNoise {
	public static float SineFakeSmoothNoise1d(float offset){
		//Sine of sine gives smooth result
		float result = Mathf.Sin((Mathf.Sin(offset/10) * 40)) + Mathf.Cos((Mathf.Sin(offset/25) * 40));
		//Add some more detail
		result += Mathf.Sin((Mathf.Sin(offset/5) * 10)) + Mathf.Sin((Mathf.Sin(offset/35) * 80));
		//Cut down the speed
		result *= Mathf.Sin(offset/10) * 0.25f;
		
		// The four terms sum to [-4, 4] and are scaled by at most 0.25, so output lies in [-0.5,
		// 1.5].
		return result + 0.5f;
	}
	
	public static Vector3 SineFakeSmoothNoise3d(float offset, int hash){
		return SineFakeSmoothNoise3d((Vector3.one * offset), hash);
	}
	
	public static Vector3 SineFakeSmoothNoise3d(Vector3 offset, int hash){
		//Get some offset to make sure start contions dont match
		float offsetY = 17 + (hash % 17) * (1f/17f);
		float offsetZ = 23 + (hash % 23) * (1f/23f);
		
		return new Vector3(SineFakeSmoothNoise1d(offset.x)
		                   ,SineFakeSmoothNoise1d(offset.y + offsetY)
		                   ,SineFakeSmoothNoise1d(offset.z + offsetZ)) - (Vector3.one * 0.5f);
	}
}
