/*
 * Drives a model through its materials. Each frame, Update packs the active vertex morphs into
 * m_vmorphBuf and then updates the bone buffers. That step runs IK, applies inherited transforms
 * and writes each bone's model-space position and rotation into m_bonePos and m_boneRot for the
 * _BonePos and _BoneRot arrays. Morph weights and IK switches live in the local x position of
 * helper Transforms, so animating those transforms animates the model. ExecuteInEditMode runs the
 * same update in the editor, and the updates only write into existing slots of the serialized
 * buffers.
 */
using UnityEngine;

namespace QuavoTo
{
[ExecuteInEditMode]
public class MMDModel : MonoBehaviour
{
	[System.Serializable]
	internal class BoneData{
		public string name;
		public int parent;
		public Vector3 offset;
		public Transform transform;
		public int bufferIdx = -1;
	};
	[System.Serializable]
	public class Morph{
		public Transform source;
		public string name{
			get { return source.name; }
		}
		/// <summary>
		/// The weight is the helper's local x. The setter passes a Vector2, which converts with z
		/// 0, so y and z are reset.
		/// </summary>
		public float value{
			get { return source.localPosition.x; }
			set { source.localPosition = new Vector2(value, 0.0f); }
		}
	};
	[System.Serializable]
	internal class VertexMorph : Morph {
		/// <summary>
		/// Sent to the shaders as the y of the morph's _VMorphs entry.
		/// </summary>
		public float offset;
	}
	[System.Serializable]
	internal class GroupMorph : Morph {}
	[System.Serializable]
	internal class UVMorph : Morph {}
	[System.Serializable]
	internal class MatMorph : Morph {}
	[System.Serializable]
	internal class BoneMorph : Morph {}
	[System.Serializable]
	internal class ikLink{
		/// <summary>
		/// UpdateIK special-cases only X, which turns a link about its local X axis within
		/// limitFrom.x to limitTo.x; any other mode rotates freely.
		/// </summary>
		public enum LimitMode{ No, X, XYZ }

		public Transform target;
		public LimitMode limitMode;
		public Vector3   limitFrom;
		public Vector3   limitTo;
	};
	[System.Serializable]
	internal class IK{
		public Transform target;
		public Transform eff;
		public int iterations;
		public float fact;
		public ikLink[] links;
		public Transform anim;
		/// <summary>
		/// IK is on while the helper's local x is below 0.5, so moving it to 1 switches that chain
		/// off.
		/// </summary>
		public bool active{ get{ return anim.localPosition.x < 0.5f; } }
	}
	[System.Serializable]
	internal class InheritTransform{
		public Transform src;
		public Transform dst;
		public bool pos;
		public bool rot;
		/// <summary>
		/// k scales the source's local position and slerps its local rotation from identity. A k of
		/// 0.5 gives half the rotation, and values outside 0..1 extrapolate because the slerp is
		/// unclamped.
		/// </summary>
		public float k;
	}

	public bool showBones = true;

	[SerializeField] internal BoneData[] m_bones;
	[SerializeField] internal Vector4[] m_bonePos;
	[SerializeField] internal Vector4[] m_boneRot;
	[SerializeField] internal Material[] m_materials;
	[SerializeField] internal Morph[] m_morphs;
	[SerializeField] internal Vector4[] m_vmorphBuf;
	[SerializeField] internal Vector4 m_vmorphCount;
	[SerializeField] internal IK[] m_iks;

	[SerializeField] internal InheritTransform[] m_inheritTransforms;

	private MMDModel(){
	}

	public Vector3 pos{
		get{ return transform.localPosition; }
		set{ transform.localPosition = value; }
	}

	public Quaternion rot{
		get{ return transform.localRotation; }
		set{ transform.localRotation = value; }
	}

	void UpdateBoneBuffer()
	{
		if (m_materials == null)
			return;

		// Multiplying by the inverse world rotation turns bone world rotations into model space.
		Quaternion invRot = Quaternion.Inverse(transform.rotation);

		// IK runs before inheritance, and both run before the buffers are filled, so inherited
		// bones follow IK results and the shaders see the final pose.
		UpdateIK();

		foreach (var e in m_inheritTransforms) {
			if (e.pos)
				e.dst.localPosition = e.src.localPosition * e.k;
			if (e.rot)
				e.dst.localRotation = Quaternion.SlerpUnclamped(Quaternion.identity, e.src.localRotation, e.k);
		}

		foreach (var e in m_bones){
			if (e.bufferIdx < 0)
				continue;

			Vector3 pos = transform.InverseTransformPoint(e.transform.position);
			Quaternion rot = invRot * e.transform.rotation;
			// The bone's offset, rotated by the bone, is added to its model-space position.
			m_bonePos[e.bufferIdx] = pos + rot * e.offset;
			m_boneRot[e.bufferIdx] = new Vector4(rot.x, rot.y, rot.z, rot.w);
		}

		foreach (var e in m_materials){
			e.SetVectorArray("_BonePos", m_bonePos);
			e.SetVectorArray("_BoneRot", m_boneRot);
		}
	}

	void UpdateMorphs()
	{
		if (m_morphs == null)
			return;

		int m = 0;
		foreach (var e in m_morphs) {
			var vm = e as VertexMorph;
			if (vm == null)
				continue;
			if (m >= m_vmorphBuf.Length)
				break;
			// Weights under 0.001 are skipped, so only contributing morphs are packed. Slots past
			// m keep old values; _VMorphsCount.x tells the shader how many are valid.
			if (vm.value < 0.001f)
				continue;
			m_vmorphBuf[m].x = vm.value;
			m_vmorphBuf[m].y = vm.offset;
			++m;
		}

		m_vmorphCount.x = m;
		foreach (var e in m_materials){
			e.SetVectorArray("_VMorphs", m_vmorphBuf);
			e.SetVector("_VMorphsCount", m_vmorphCount);
		}
	}

	void UpdateIK()
	{
		if (m_iks == null)
			return;
		
		foreach (var e in m_iks) {
			if (!e.active)
				continue;

			Vector3 dstPos = e.target.position;
			
			// Each pass turns every link so the direction from that link to the effector points
			// toward the target.
			for(int iter=0; iter<e.iterations; ++iter){
				foreach (var lk in e.links) {
					Vector3 currPos = lk.target.position;
					Vector3 dirSrc = Normalize(dstPos - currPos);
					Vector3 dirDst = Normalize(e.eff.position - currPos);

					// When the two directions already match, setting iter to the iteration count
					// ends both loops.
					if ((dirDst - dirSrc).sqrMagnitude < 1e-7f) {
						iter = e.iterations;
						break;
					}
					
					float dp = Mathf.Clamp(Vector3.Dot(dirDst, dirSrc), -1f, 1f);
					// The step is capped per pass: with fact 0.5, the first pass turns at most 2
					// radians, the second 4.
					float rot = Mathf.Min(Mathf.Acos(dp), e.fact * (iter + 1) * 4f);
					// The axis is expressed in the link's local space, so the rotation can be
					// appended to localRotation.
					Vector3 n = Normalize(lk.target.InverseTransformDirection(Vector3.Cross(dirDst, dirSrc)));
					if (lk.limitMode == ikLink.LimitMode.X) {
						if (n.x < 0) rot = -rot;
						Quaternion tmpq = lk.target.localRotation * QuaternionX(rot);
						// Recovers an angle about X from the combined rotation and clamps it. The
						// result replaces the local rotation with a pure X rotation, discarding
						// any Y or Z part.
						float angle2 = Mathf.Atan2(tmpq.w * tmpq.x + tmpq.y * tmpq.z, 0.5f - tmpq.x * tmpq.x - tmpq.z * tmpq.z);
						angle2 = RestrictAngle(angle2, lk.limitFrom.x, lk.limitTo.x);
						tmpq = QuaternionX(angle2);
						lk.target.localRotation = tmpq;
					} else {
						lk.target.localRotation *= Quaternion.AngleAxis(rot * Mathf.Rad2Deg, n);
					}
				}
			}
		}
	}
	
	static Vector3 Normalize(Vector3 v) {
		float m = v.magnitude;
		// Near-zero vectors return unit X, which keeps later dot and cross products finite.
		return m < 1e-6f ? new Vector3(1f, 0f, 0f) : v * (1f / m);
	}
	Quaternion QuaternionX(float angle) {
		angle *= 0.5f;
		// Half-angle form of a rotation of angle radians about X.
		return new Quaternion(Mathf.Sin(angle), 0f, 0f, Mathf.Cos(angle));
	}
	/// <summary>
	/// Reflects an overshoot back into range. With range 0..1, −0.3 becomes 0.3; −1.5 would reflect
	/// to 1.5, which is past the top, so it clamps to 0.
	/// </summary>
	float RestrictAngle(float a, float from, float to) {
		if(a < from) {
			float tmp = 2f * from - a;
			a = (tmp > to) ? from : tmp;
		}
		if(a > to) {
			float tmp = 2f * to - a;
			a = (tmp < from) ? to : tmp;
		}
		return a;
	}

	/// <summary>
	/// The first morph whose name matches is set; false when the name is empty or no morph matches.
	/// </summary>
	public bool SetMorph(string name, float value)
	{
		if (m_morphs == null || string.IsNullOrEmpty(name))
			return false;
		foreach (var e in m_morphs) {
			if (e.name != name)
				continue;
			e.value = value;
			return true;
		}
		return false;
	}

	void Start()
	{
	}

	public Morph[] Morphs{
		get { return m_morphs; }
	}
	
	void Update()
	{
		UpdateMorphs();
		UpdateBoneBuffer();
	}
}

}
