/*
 * Reads a PMX model from bytes supplied by ResourcesProvider and builds a GameObject with an
 * MMDModel component, a mesh split into one submesh per material, and a bone transform hierarchy.
 * It also builds IK and inherited-transform records and a float texture of vertex morph offsets.
 * LoadPmx walks the binary stream strictly in file order using the small Read helpers, so each
 * section must be consumed completely, even when its values are dropped. Per-vertex bone indices
 * are remapped to compact slots that both the mesh colors and each bone's bufferIdx use. Most
 * failed checks return null; a nonzero joint type returns the model built so far.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;

namespace QuavoTo
{
    /// <summary>
    /// Only static members, so every call keeps its state in LoadPmx locals and in the MMDModel it
    /// fills; calls share nothing.
    /// </summary>
    public class MMDLoader
    {
        // Enums
        enum MorphType { Group, Vertex, Bone, UV0, UV1, UV2, UV3, UV4, Material }
        /// <summary>
        /// Cast straight from the rigid body shape byte: 0 is Sphere, 1 is Box and 2 is Capsule.
        /// </summary>
        enum RigidShapeType { Sphere, Box, Capsule }
        /// <summary>
        /// Cast straight from the last byte of each rigid body record: 0 is Static, 1 is Dynamic
        /// and 2 is Aligned.
        /// </summary>
        enum RigidKinematicState { Static, Dynamic, Aligned }

        // Structs
        class VMorphData
        {
            /// <summary>
            /// Position of the owning morph in model.m_morphs.
            /// </summary>
            public int idx;
            /// <summary>
            /// Vertex indices read unsigned, parallel to pos, so vertex ind[i] is moved by pos[i].
            /// </summary>
            public int[] ind;
            public Vector3[] pos;
        }
        /// <summary>
        /// One chain element of an IK entry: a bone index, plus angle bounds that are filled only
        /// when hasLimit is true.
        /// </summary>
        class IKLink
        {
            public int idx;
            public bool hasLimit;
            public Vector3 limitFrom;
            public Vector3 limitTo;
        }
        class IKData
        {
            /// <summary>
            /// Index of the bone whose flags carried the IK bit; effIdx is the bone index read
            /// right after those flags. Both become transforms only once all bones exist.
            /// </summary>
            public int targetIdx;
            public int effIdx;
            public int iterations;
            public float fact;
            public IKLink[] links;
        }
        class InheritTransform
        {
            /// <summary>
            /// Bone dstIdx takes position and/or rotation from srcIdx, scaled by the float k read
            /// after the source index; pos and rot come from flag bits 0x0200 and 0x0100.
            /// </summary>
            public int srcIdx;
            public int dstIdx;
            public float k;
            public bool pos;
            public bool rot;
        }
        class RigidBody
        {
            /// <summary>
            /// Filled in file order while the rigid body section is parsed, so the reader reaches
            /// the joint section.
            /// </summary>
            public string name;
            public int bone;
            public byte collisionGroup;
            public UInt16 collisionMask;
            public RigidShapeType type;
            public Vector3 pos;
            public Vector3 rot;
            public Vector3 size;
            public float velAttenuation;
            public float rotAttenuation;
            public float mass;
            public float restriction;
            public float friction;
            public RigidKinematicState kinematicState;
        }
        struct Joint
        {
            public string name;
            /// <summary>
            /// Indices into the rigid body list, read with rigidIdxSize width.
            /// </summary>
            public int rigidSrc;
            public int rigidDst;
            public Vector3 pos;
            public Vector3 posMin;
            public Vector3 posMax;
            public Vector3 posSpring;
            public Vector3 rot;
            public Vector3 rotMin;
            public Vector3 rotMax;
            public Vector3 rotSpring;
        }
        
        /// <summary>
        /// Returns null when no data is found or a check fails, otherwise the MMDModel on a new
        /// GameObject. The directory of path is also the base for relative texture and toon paths.
        /// </summary>
        static public MMDModel LoadPmx(string path)
        {
            MMDModel mmdModel;
            {
                // A null result returns null before any GameObject is created.
                byte[] fileData = ResourcesProvider.LoadData(path);
                if (fileData == null)
                {
                    return null;
                }
                // Each section depends on the reader sitting exactly at its start, so every field
                // must be read in order, even those whose values are dropped.
                using (BinaryReader reader = new BinaryReader(new MemoryStream(fileData)))
                {
                    // Magic bytes & version
                    byte[] magic = reader.ReadBytes(4);
                    // The first three of the four bytes read must be 'P', 'M' and 'X'.
                    if(magic[0] != (byte)'P' || magic[1] != (byte)'M' || magic[2] != (byte)'X')
                    {
                        return null;
                    }

                    float version = reader.ReadSingle();
                    // Exact float comparison: 2.0 passes, while any other value, such as 2.1, is
                    // logged and rejected.
                    if(version != 2.0f)
                    {
                        Debug.Log("Unsupported PMX version: " + version);
                        return null;
                    }

                    // This byte counts the header bytes that follow: the encoding byte, the
                    // extra-vector count and the six index widths make eight.
                    if (reader.ReadByte() != 8)
                    {
                        Debug.Log("Unsupported PMX: unsuppoerted header");
                        return null;
                    }
                    
                    // Index widths in bytes (1, 2 or 4) that ReadIdx and ReadUIdx use for every
                    // later index of each kind.
                    int boneIdxSize = 0, texIdxSize = 0, matIdxSize = 0,
                        morphIdxSize = 0, rigidIdxSize = 0, vertIdxSize = 0;

                    // Text encoding
                    byte encodingIdx = reader.ReadByte();
                    // Only encoding byte 0 passes; ReadString decodes every string as UTF-16
                    // little-endian.
                    if (encodingIdx > 0)
                    {
                        Debug.Log("Unsupported PMX: unsupported text encoding");
                        return null;
                    }

                    // --- HEADER STUFF START ---
                    byte numAdditionalVec4 = reader.ReadByte();
                    // Width order is fixed by the file: vertex, texture, material, bone, morph,
                    // then rigid body.
                    vertIdxSize = reader.ReadByte();
                    texIdxSize = reader.ReadByte();
                    matIdxSize = reader.ReadByte();
                    boneIdxSize = reader.ReadByte();
                    morphIdxSize = reader.ReadByte();
                    rigidIdxSize = reader.ReadByte();

                    // All four strings must be read to advance the stream; only modelName is used
                    // later, as part of the GameObject name.
                    string modelName = ReadString(reader, encodingIdx);
                    string englishModelName = ReadString(reader, encodingIdx);
                    string comment = ReadString(reader, encodingIdx);
                    string englishComment = ReadString(reader, encodingIdx);
                    // --- HEADER STUFF END ---

                    // --- VERTEX STUFF START ---
                    int vertCount = reader.ReadInt32();
                    // An empty vertex list is rejected before any per-vertex arrays are sized.
                    if(vertCount == 0)
                    {
                        Debug.Log("Unsupported PMX: no verts found");
                        return null;   
                    }
                    // All per-vertex arrays share the index iVert, so each vertex's data sits at
                    // the same position in every array.
                    Vector3[] vertices = new Vector3[vertCount];
                    Vector3[] normals = new Vector3[vertCount];
                    Vector2[] uvs = new Vector2[vertCount];
                    // Four bone slots per vertex at iVert*4 to iVert*4+3. Slots a skinning mode
                    // does not write stay 0 with weight 0, so they still refer to bone 0.
                    int[] boneIds = new int[vertCount * 4];
                    Vector4[] weights = new Vector4[vertCount];
                    // x holds the per-vertex edge float. y is filled later with the vertex-morph
                    // slot, and the pair is assigned as mesh.uv2.
                    Vector2[] edge = new Vector2[vertCount];
                    for (int iVert = 0; iVert < vertCount; iVert++)
                    {
                        vertices[iVert] = ReadVec3(reader);
                        normals[iVert] = ReadVec3(reader);
                        uvs[iVert].x = reader.ReadSingle();
                        // V is flipped for Unity, so 0.25 in the file becomes 0.75.
                        uvs[iVert].y = 1.0f - reader.ReadSingle();

                        // additional vec4 (uv1-4)
                        reader.BaseStream.Position += numAdditionalVec4 * 4 * 4;

                        // The extra vectors were skipped just above at 16 bytes each, so 2 extra
                        // vectors skip 32 bytes. This byte selects the skinning layout that
                        // follows.
                        byte vertSkinning = reader.ReadByte();

                        // Each case consumes a different payload size. An unknown type returns
                        // null because the start of the next vertex can no longer be found.
                        switch (vertSkinning)
                        {
                        case 0: // BDEF1
                            boneIds[iVert * 4 + 0] = ReadIdx(reader, boneIdxSize);
                            weights[iVert].x = 1.0f;
                            break;

                        // Two bones, with the second weight as the complement: 0.7 gives weights
                        // (0.7, 0.3).
                        case 1: // BDEF2
                            boneIds[iVert * 4 + 0] = ReadIdx(reader, boneIdxSize);
                            boneIds[iVert * 4 + 1] = ReadIdx(reader, boneIdxSize);
                            weights[iVert].x = reader.ReadSingle();
                            weights[iVert].y = 1.0f - weights[iVert].x;
                            break;

                        // Four indices come first, then four weights, stored as given in x to w.
                        case 2: // BDEF4
                            for (int i = 0; i < 4; i++)
                            {
                                boneIds[iVert * 4 + i] = ReadIdx(reader, boneIdxSize);
                            }
                            for (int i = 0; i < 4; i++)
                            {
                                weights[iVert][i] = reader.ReadSingle();
                            }
                            break;

                        // Weighted like the two-bone case; the next 36 bytes (nine floats) are
                        // then skipped.
                        case 3: // SDEF
                            boneIds[iVert * 4 + 0] = ReadIdx(reader, boneIdxSize);
                            boneIds[iVert * 4 + 1] = ReadIdx(reader, boneIdxSize);
                            weights[iVert].x = reader.ReadSingle();
                            weights[iVert].y = 1.0f - weights[iVert].x;
                            reader.BaseStream.Position += 36;
                            break;

                        default:
                            Debug.Log("pmx load error: invalid skining\n");
                            return null;
                        }

                        // Read last for every skinning type, after that type's payload.
                        edge[iVert].x = reader.ReadSingle();
                    }

                    // Gives each distinct bone index a compact slot in first-seen order: boneIds
                    // 5, 5, 2, 0 give 5→0, 2→1, 0→2. The float values are cast back to int for
                    // bone.bufferIdx, and the count sizes m_bonePos and m_boneRot.
                    Dictionary<int, float> boneMap = new Dictionary<int, float>();

                    foreach (int boneId in boneIds)
                    {
                        if (!boneMap.ContainsKey(boneId))
                        {
                            boneMap.Add(boneId, boneMap.Count);
                        }
                    }

                    // Each vertex color carries the compact slots of its four bones in r, g, b and
                    // a as floats; the matching weights go into mesh.tangents.
                    Color[] colors = new Color[vertCount];
                    for (int i = 0; i < vertCount; i++)
                    {
                        for (int j = 0; j < 4; ++j)
                        {
                            // Every lookup succeeds because the map was built from this same
                            // boneIds array.
                            colors[i][j] = boneMap[boneIds[i * 4 + j]];
                        }
                    }
                    // --- VERTEX STUFF END ---

                    // --- INDICES START ---
                    int indexCount = reader.ReadInt32();
                    int[] indices = new int[indexCount];
				
				    // Widths 1 and 2 are read unsigned so indices up to 255 or 65535 are kept;
				    // width 4 is read as a signed int.
				    switch (vertIdxSize) {
				        case 1:
					        for(int ii = 0; ii < indexCount; ii++) indices[ii] = reader.ReadByte();
					        break;
				        case 2:
					        for(int ii = 0; ii < indexCount; ii++) indices[ii] = reader.ReadUInt16();
					        break;
				        case 4:
					        for(int ii = 0; ii < indexCount; ii++) indices[ii] = reader.ReadInt32();
					        break;
				        default:
                            Debug.Log("pmx load error: invalid index size");
					        return null;
				    }
                    // --- INDICES END ---

                    GameObject obj = new GameObject("mmd " + modelName);
                    MMDModel model = obj.AddComponent<MMDModel>();

                    // Set up components
                    MeshRenderer meshRen = obj.gameObject.AddComponent<MeshRenderer>();
                    MeshFilter meshFil = obj.gameObject.AddComponent<MeshFilter>();
                    Mesh mesh = meshFil.mesh;
                    mesh.Clear();

                    // The 32-bit index format must be set before vertices are assigned, because
                    // with 16-bit indices Unity cannot address more than 65535 vertices.
                    if(vertIdxSize == 4)
                        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;

				    mesh.vertices = vertices;
				    mesh.normals = normals;
				    mesh.uv = uvs;
                    mesh.colors = colors;
                    // Tangents serve as the per-vertex weight channel, matching the four bone
                    // slots stored in colors.
                    mesh.tangents = weights;
                    // Sized by the number of distinct bones that vertices reference, not by the
                    // bone count in the file.
                    model.m_bonePos = new Vector4[boneMap.Count];
                    model.m_boneRot = new Vector4[boneMap.Count];

                    

                    // --- TEXTURES ---
                    var sharedTextures = new SharedTextures();
                    Material[] materials;
                    {
                        int numTextures = reader.ReadInt32();
                        Texture2D[] textures = new Texture2D[numTextures];
                        // Texture paths are relative to the model file's directory; backslashes
                        // become forward slashes before combining.
                        string dir = Path.GetDirectoryName(path);
                        for (int iTex = 0; iTex < numTextures; iTex++)
                        {
                            string texPath = ReadString(reader, encodingIdx).Replace('\\', '/');

                            // An empty path leaves a null slot, which the material code checks
                            // before use.
                            if (texPath.Length > 0)
                            {
                                textures[iTex] = sharedTextures.Load(Path.Combine(dir, texPath));
                            }
                        }

                        int numMats = reader.ReadInt32();
                        materials = new Material[numMats];

                        // One submesh per material, in file order.
                        mesh.subMeshCount = numMats;
                        // Running start into the index array: with counts 300 and 150, material 0
                        // takes entries 0–299 and material 1 takes entries 300–449.
                        int iFace = 0;
                        for (int iMat = 0; iMat < numMats; iMat++)
                        {
                            string matName = ReadString(reader, encodingIdx);
                            string englishMatName = ReadString(reader, encodingIdx);
                            Vector3 diffuseCol = ReadVec3(reader);
                            float diffuseAlpha = reader.ReadSingle();
                            Vector3 specularCol = ReadVec3(reader);
                            float specularAlpha = reader.ReadSingle();
                            // A zero or negative specular alpha turns specular off by making the
                            // color black with alpha 1.
                            if(specularAlpha <= 0.0f)
                            {
                                specularCol.Set(0, 0, 0);
                                specularAlpha = 1.0f;
                            }
                            Vector3 ambientCol = ReadVec3(reader);

                            byte drawingFlags = reader.ReadByte();
                            Vector3 edgeColor = ReadVec3(reader);
                            float edgeScale = reader.ReadSingle();
                            float edgeZOffset = reader.ReadSingle();

                            // Signed indices, so a stored -1 (byte 0xFF at width 1) means no
                            // texture.
                            int texIdx = ReadIdx(reader, texIdxSize);
                            int texEnvIdx = ReadIdx(reader, texIdxSize);
                            byte texEnvMode = reader.ReadByte();
                            byte shareToonFlag = reader.ReadByte();
                            // With the shared flag set, the toon value is a signed byte that picks
                            // a shared toon file; otherwise it is an ordinary texture index of
                            // texIdxSize width.
                            int texToonIdx = (shareToonFlag > 0) ? (int)reader.ReadSByte() : ReadIdx(reader, texIdxSize);
                            string metaDataStr = ReadString(reader, encodingIdx);
                            int faceCount = reader.ReadInt32();

                            // faceCount counts index entries, not triangles; Slice copies that run
                            // into submesh iMat.
                            mesh.SetTriangles(Slice(indices, iFace, faceCount), iMat);
                            iFace += faceCount;

                            Material mat = materials[iMat] = new Material(Shader.Find("PMX Shader"));
                            mat.name = matName;
                            mat.SetVector("_DiffuseColor", new Vector4(diffuseCol.x, diffuseCol.y, diffuseCol.z, diffuseAlpha));
                            mat.SetVector("_AmbientColor", new Vector4(ambientCol.x, ambientCol.y, ambientCol.z, 1.0f));
                            mat.SetVector("_SpecularColor", new Vector4(specularCol.x, specularCol.y, specularCol.z, specularAlpha));

                            // The wrap mode is set on the Texture2D object itself, so every
                            // material using that texture slot sees Repeat.
                            if (texIdx >= 0 && textures[texIdx] != null)
                            {
                                Texture2D tex = textures[texIdx];
                                tex.wrapModeU =  tex.wrapModeV = TextureWrapMode.Repeat;
                                mat.SetTexture("_MainTex", textures[texIdx]);
                            }

                            Texture2D toonTexture = null;
                            if(shareToonFlag > 0)
                            {
                                // Shared toon index 0 becomes "toon01.bmp" and index 9 becomes
                                // "toon10.bmp". The model directory is tried first, then the
                                // mmd/toon/ path.
                                string toonName = "toon" + (texToonIdx + 1).ToString("D2") + ".bmp";
                                toonTexture = sharedTextures.Load(Path.Combine(dir, toonName));
                                if (toonTexture == null)
                                    toonTexture = sharedTextures.Load("mmd/toon/" + toonName);
                                
                            }
                            else if(texToonIdx >= 0 && textures[texToonIdx] != null)
                            {
                                toonTexture = textures[texToonIdx];
                            }

                            if (toonTexture != null)
                            {
                                // Toon textures are clamped on both axes, so lookups at the edges
                                // do not wrap around.
                                toonTexture.wrapModeU = TextureWrapMode.Clamp;
                                toonTexture.wrapModeV =  TextureWrapMode.Clamp;
                                mat.SetTexture("_ToonTex", toonTexture);
                            }

                            // Mode 1 sets _EnvMode to (1,0), mode 2 to (0,1), and any other
                            // nonzero mode to (0,0). Mode 0 leaves the environment texture unset.
                            if (texEnvMode > 0 && texEnvIdx >= 0 && textures[texEnvIdx] != null)
                            {
                                mat.SetTexture("_EnvTex", textures[texEnvIdx]);
                                mat.SetVector("_EnvMode", new Vector4(texEnvMode == 1 ? 1.0f : 0, texEnvMode == 2 ? 1.0f : 0));
                            }

                            // When flag bit 0x01 is set, _Cull becomes 0, which is CullMode.Off in
                            // Unity; otherwise the shader's default culling stays.
                            bool doubleSided = (drawingFlags & 0x01) == 0;
                            if(!doubleSided)
                            {
                                mat.SetInt("_Cull", 0);
                            }
                            
                            bool drawingEdge = (drawingFlags & 0x10) != 0;
                            if(!drawingEdge)
                            {
                                continue;
                            }
                        }
                    }

                    // --- BONES START ---
                    {
                        // Bones stay in file order, because every parent, IK, link and inherit
                        // index refers to that order.
                        int boneCount = reader.ReadInt32();
                        model.m_bones = new MMDModel.BoneData[boneCount];
                        List<IKData> iks = new List<IKData>();
                        List<InheritTransform> inheritTransforms = new List<InheritTransform>();
                        for (int iBone = 0; iBone < boneCount; iBone++)
                        {
                            MMDModel.BoneData bone = model.m_bones[iBone] = new MMDModel.BoneData();

                            string boneName = ReadString(reader, encodingIdx);
                            string boneNameEn = ReadString(reader, encodingIdx);
                            Vector3 bonePos = ReadVec3(reader);
                            // Signed index; -1 means no parent, and the bone is later attached to
                            // the model root.
                            bone.parent = ReadIdx(reader, boneIdxSize);
                            reader.ReadInt32(); // transform layer

                            // Transforms start unparented at the world position from the file.
                            // Parenting waits until every bone exists, because a parent index can
                            // point to a later bone.
                            bone.transform = new GameObject(bone.name = boneName).transform;
                            bone.transform.position = bonePos;

                            // Bones that no vertex references have no compact slot and keep their
                            // default bufferIdx.
                            if (boneMap.ContainsKey(iBone))
                            {
                                bone.bufferIdx = (int) boneMap[iBone];
                            }

                            // Flag bits decide which optional fields follow, and they are tested
                            // in stream order so the reader stays aligned.
                            UInt16 flags = reader.ReadUInt16();

                            // Bit 0x0001 selects a bone index, otherwise a vector is stored;
                            // either one is read and dropped.
                            if ((flags & 0x0001) != 0)
                            {
                                ReadIdx(reader, boneIdxSize);
                            }
                            else
                            {
                                ReadVec3(reader);
                            }

                            bool moveAppend = ((flags & 0x0200) != 0);
                            bool rotAppend = ((flags & 0x0100) != 0);
                            // Either append bit means a source index and a float follow. An entry
                            // with a negative source is read but not recorded.
                            if (moveAppend || rotAppend)
                            {
                                InheritTransform it = new InheritTransform();
                                it.srcIdx = ReadIdx(reader, boneIdxSize);
                                it.dstIdx = iBone;
                                it.k = reader.ReadSingle();
                                it.pos = moveAppend;
                                it.rot = rotAppend;
                                if (it.srcIdx >= 0)
                                    inheritTransforms.Add(it);
                            }

                            // Bit 0x0400 adds one vector, which is skipped.
                            if ((flags & 0x0400) != 0)
                            {
                                ReadVec3(reader);
                            }

                            // Bit 0x0800 adds two vectors, which are skipped.
                            if ((flags & 0x0800) != 0) {
                                ReadVec3(reader);
                                ReadVec3(reader);
                            }

                            // Bit 0x2000 adds one int, which is skipped.
                            if ((flags & 0x2000) != 0)
                            {
                                reader.ReadInt32();
                            }

                            // Bit 0x0020 marks an IK bone. Its data is the last optional block, so
                            // non-IK bones go straight on to the next bone.
                            bool ik = ((flags & (1 << 5)) != 0);
                            if (!ik)
                                continue;

                            IKData ikData = new IKData();
                            ikData.targetIdx = iBone;
                            ikData.effIdx = ReadIdx(reader, boneIdxSize);
                            ikData.iterations = reader.ReadInt32();
                            ikData.fact = reader.ReadSingle();

                            int numLinks = reader.ReadInt32();
                            ikData.links = new IKLink[numLinks];
                            for (int iLink = 0; iLink < numLinks; iLink++)
                            {
                                IKLink link = ikData.links[iLink] = new IKLink();
                                link.idx = ReadIdx(reader, boneIdxSize);

                                // Limit vectors follow only when this byte is nonzero.
                                link.hasLimit = reader.ReadByte() != 0;
                                if (!link.hasLimit)
                                    continue;

                                link.limitFrom = ReadVec3(reader);
                                link.limitTo = ReadVec3(reader);
                            }
                            iks.Add(ikData);
                        }

                        // Reparents each bone under its parent bone, or the model root for -1,
                        // keeping the world position read from the file.
                        foreach (MMDModel.BoneData bd in model.m_bones)
                        {
                            Vector3 pos = bd.transform.position;
                            Transform parent = (bd.parent >= 0) ? model.m_bones[bd.parent].transform : model.transform;

                            bd.transform.SetParent(parent);
                            bd.transform.position = pos;
                        }

                        // IK helper transforms sit under "ikstate", one per IK entry, each named
                        // after its target bone.
                        Transform iksTrans = new GameObject("ikstate").transform;
                        iksTrans.SetParent(model.transform);

                        model.m_iks = new MMDModel.IK[iks.Count];

                        for (int iIk = 0; iIk < iks.Count; ++iIk)
                        {
                            IKData ik = iks[iIk];
                            // Bone indices are turned into transforms only here, once all bone
                            // objects exist.
                            MMDModel.IK mmdik = model.m_iks[iIk] = new MMDModel.IK()
                            {
                                target = model.m_bones[ik.targetIdx].transform,
                                eff = model.m_bones[ik.effIdx].transform,
                                iterations = ik.iterations,
                                fact = ik.fact,
                                links = new MMDModel.ikLink[ik.links.Length]
                            };

                            mmdik.anim = new GameObject(mmdik.target.name).transform;
                            mmdik.anim.SetParent(iksTrans);

                            for (int i = 0; i < ik.links.Length; ++i)
                            {
                                IKLink link = ik.links[i];
                                // A limited link starts in XYZ mode and is narrowed to X when both
                                // bounds have y and z within 0.001 of zero, e.g. from (-3.1, 0, 0)
                                // to (-0.01, 0, 0).
                                MMDModel.ikLink.LimitMode limitmode = (link.hasLimit ? MMDModel.ikLink.LimitMode.XYZ : MMDModel.ikLink.LimitMode.No);
                                if(link.hasLimit)
                                {
                                    const float eps = 0.001f;
                                    if(Mathf.Abs(link.limitFrom.y) < eps && Mathf.Abs(link.limitTo.y) < eps &&
                                        Mathf.Abs(link.limitFrom.z) < eps && Mathf.Abs(link.limitTo.z) < eps)
                                    {
                                        limitmode = MMDModel.ikLink.LimitMode.X;
                                    }
                                }

                                mmdik.links[i] = new MMDModel.ikLink()
                                {
                                    target = model.m_bones[link.idx].transform,
                                    limitMode = limitmode,
                                    limitFrom = link.limitFrom,
                                    limitTo = link.limitTo
                                };
                            }

                        }

                        
                        // Runs after the IK links are built from the bone transforms. It inserts a
                        // "__pivot" parent above each bone that takes over the bone's old parent
                        // and local position, leaving the bone at local zero.
                        foreach (MMDModel.BoneData bd in model.m_bones)
                        {
                            // Negated world rest position, e.g. a bone at (0, 1.2, 0) gets (0,
                            // -1.2, 0).
                            bd.offset = -bd.transform.position;

                            Vector3 pivot = bd.transform.localPosition;

                            // The pivot takes the bone's old parent and old localPosition, so the
                            // bone's world position is unchanged.
                            Transform pivotGo = new GameObject(bd.name + "__pivot").transform;
                            pivotGo.SetParent(bd.transform.parent);
                            bd.transform.SetParent(pivotGo);

                            bd.transform.localPosition = Vector3.zero;

                            pivotGo.localPosition = pivot;
                        }

                        // Source and destination indices become transforms now that every bone
                        // exists.
                        model.m_inheritTransforms = new MMDModel.InheritTransform[inheritTransforms.Count];
                        for (int iIt = 0; iIt < inheritTransforms.Count; ++iIt)
                        {
                            InheritTransform it = inheritTransforms[iIt];
                            Transform src = model.m_bones[it.srcIdx].transform;
                            Transform dst = model.m_bones[it.dstIdx].transform;

                            model.m_inheritTransforms[iIt] = new MMDModel.InheritTransform()
                            {
                                src = src,
                                dst = dst,
                                pos = it.pos,
                                rot = it.rot,
                                k = it.k,
                            };
                        }
                    }
                    // --- BONES END ---

                    // --- MORPHS START ---
                    Transform morphs = new GameObject("morphs").transform;
                    // Parent for one empty GameObject per morph, each named after its morph.
                    morphs.transform.SetParent(model.transform);

                    // Vertex morph data is gathered here and packed into a texture once all morphs
                    // are read.
                    List<VMorphData> vertexMorphs = new List<VMorphData>();

                    {
                        int numMorphs = reader.ReadInt32();
                        model.m_morphs = new MMDModel.Morph[numMorphs];
                        for (int iMorph = 0; iMorph < numMorphs; iMorph++)
                        {
                            string morphName = ReadString(reader, encodingIdx);
                            string morphNameEn = ReadString(reader, encodingIdx);
                            byte panel = reader.ReadByte();
                            // The type byte is cast straight to MorphType; a value outside 0–8
                            // reaches the default case and returns null.
                            MorphType morphType = (MorphType) reader.ReadByte();
                            int morphDataCount = reader.ReadInt32();

                            switch (morphType)
                            {
                                // Group entries (an index and a weight) are read only to advance
                                // the stream.
                                case MorphType.Group:
                                    model.m_morphs[iMorph] = new MMDModel.GroupMorph();
                                    for (int iEffected = 0; iEffected < morphDataCount; iEffected++)
                                    {
                                        ReadIdx(reader, morphIdxSize);
                                        reader.ReadSingle();
                                    }
                                    break;
                                case MorphType.Vertex:
                                    {
                                        // offset starts as this morph's ordinal among vertex
                                        // morphs and is later multiplied by the slot size, which
                                        // gives its first texel.
                                        MMDModel.VertexMorph vmorph = new MMDModel.VertexMorph() { offset = vertexMorphs.Count };
                                        model.m_morphs[iMorph] = vmorph;

                                        VMorphData vm = new VMorphData();
                                        vm.idx = iMorph;
                                        vm.ind = new int[morphDataCount];
                                        vm.pos = new Vector3[morphDataCount];
                                        for (int iEffected = 0; iEffected < morphDataCount; iEffected++)
                                        {
                                            // Vertex indices are read unsigned, unlike bone or
                                            // material indices.
                                            vm.ind[iEffected] = ReadUIdx(reader, vertIdxSize);
                                            vm.pos[iEffected] = ReadVec3(reader);
                                        }
                                        vertexMorphs.Add(vm);
                                    }
                                    break;
                                case MorphType.UV0:
                                case MorphType.UV1:
                                case MorphType.UV2:
                                case MorphType.UV3:
                                case MorphType.UV4:
                                    // Each UV entry is an index, two floats and 8 more bytes, all
                                    // dropped.
                                    model.m_morphs[iMorph] = new MMDModel.UVMorph();
                                    for (int iEffected = 0; iEffected < morphDataCount; iEffected++)
                                    {
                                        ReadUIdx(reader, vertIdxSize);
                                        reader.ReadSingle();
                                        reader.ReadSingle();
                                        reader.BaseStream.Position += 8;
                                    }
                                    break;
                                case MorphType.Material:
                                    // Material morph entries are parsed field by field and
                                    // dropped; only the morph object is kept.
                                    model.m_morphs[iMorph] = new MMDModel.MatMorph();
                                    for (int iEffected = 0; iEffected < morphDataCount; iEffected++)
                                    {
                                        int matIndex = ReadIdx(reader, matIdxSize);
                                        byte blingMode = reader.ReadByte();
                                        Vector3 diffuseScale = ReadVec3(reader);
                                        float diffuseAlphaScale = reader.ReadSingle();
                                        Vector3 specularScale = ReadVec3(reader);
                                        float specularityScale = reader.ReadSingle();
                                        Vector3 ambientScale = ReadVec3(reader);
                                        Vector3 edgeColorScale = ReadVec3(reader);
                                        float edgeAlphaScale = reader.ReadSingle();
                                        float edgeSizeScale = reader.ReadSingle();
                                        float textureTint_R = reader.ReadSingle();
                                        float textureTint_G = reader.ReadSingle();
                                        float textureTint_B = reader.ReadSingle();
                                        float textureTint_A = reader.ReadSingle();
                                        float envTint_R = reader.ReadSingle();
                                        float envTint_G = reader.ReadSingle();
                                        float envTint_B = reader.ReadSingle();
                                        float envTint_A = reader.ReadSingle();
                                        float toonTint_R = reader.ReadSingle();
                                        float toonTint_G = reader.ReadSingle();
                                        float toonTint_B = reader.ReadSingle();
                                        float toonTint_A = reader.ReadSingle();
                                    }
                                    break;
                                case MorphType.Bone:
                                    // Bone morph entries (an index, a position and a rotation) are
                                    // read and dropped.
                                    model.m_morphs[iMorph] = new MMDModel.BoneMorph();
                                    for (int iEffected = 0; iEffected < morphDataCount; iEffected++)
                                    {
                                        int boneIndex = ReadIdx(reader, boneIdxSize);
                                        Vector3 pos = ReadVec3(reader);
                                        Quaternion rot;
                                        rot.x = reader.ReadSingle();
                                        rot.y = reader.ReadSingle();
                                        rot.z = reader.ReadSingle();
                                        rot.w = reader.ReadSingle();
                                    }
                                    break;
								
                                default:
                                    Debug.Log("Unsupported morph type: " + morphType);
                                    return null;
                            }

                            // Every morph that reaches this point gets a source transform named
                            // after it.
                            model.m_morphs[iMorph].source = new GameObject(morphName).transform;
                            Transform mt = model.m_morphs[iMorph].source;
                            mt.SetParent(morphs);
                        }
                    }

                    // Numbers each distinct vertex touched by any vertex morph from 1 upward, in
                    // first-seen order; slot 0 is left for vertices that no morph moves.
                    Dictionary<int, int> morphIndices = new Dictionary<int, int>();
                    foreach (VMorphData vm in vertexMorphs)
                    {
                        foreach (int i in vm.ind)
                        {
                            if (!morphIndices.ContainsKey(i))
                            {
                                morphIndices.Add(i, morphIndices.Count + 1);
                            }
                        }
                    }

                    // Slots per morph: one per touched vertex plus the empty slot 0.
                    int size = morphIndices.Count + 1;

                    int texWidth = 512;

                    // Worked example: two morphs touching vertices {10,20} and {20,30} map 10→1,
                    // 20→2, 30→3, giving size 4 and total 8 texels.
                    int total = vertexMorphs.Count * size;

                    // Width doubles from 512 until width squared covers total, so 300000 texels
                    // need width 1024.
                    while (total > texWidth * texWidth)
                    {
                        texWidth *= 2;
                    }

                    // Row count rounded up: 300000 texels at width 1024 give 293 rows.
                    int texHeight = (total + texWidth - 1) / texWidth;

                    // Four floats per texel (RGBA). Only x, y and z are filled, so w and each
                    // morph's slot 0 stay zero.
                    float[] vmorphBuf = new float[texWidth * texHeight * 4];
                    model.m_vmorphBuf = new Vector4[16];
                    model.m_vmorphCount.y = texWidth;
                    model.m_vmorphCount.z = texHeight;
                    foreach (MMDModel.Morph m in model.m_morphs)
                    {
                        // Turns each vertex morph's ordinal into its first texel index, so ordinal
                        // 1 with size 4 becomes 4.
                        if (m is MMDModel.VertexMorph)
                            (m as MMDModel.VertexMorph).offset *= size;
                    }

                    int iVMorph = 0;
                    foreach (VMorphData vm in vertexMorphs)
                    {
                        for(int i = 0; i < vm.ind.Length; ++i)
                        {
                            Vector3 pos = vm.pos[i];

                            // Float index of the texel for this morph and vertex; in the example,
                            // morph 1 moving vertex 30 lands at texel 1*4+3 = 7, which is float
                            // 28.
                            int index = (iVMorph * size + morphIndices[vm.ind[i]]) * 4;
                            vmorphBuf[index] = pos.x;
                            vmorphBuf[index + 1] = pos.y;
                            vmorphBuf[index + 2] = pos.z;
                        }

                        iVMorph++;
                    }

                    // Each touched vertex carries its slot number in uv2.y; untouched vertices
                    // keep 0, which points at the empty slot.
                    for (int i = 0; i < vertCount; ++i)
                    {
                        int idx;
                        if (morphIndices.TryGetValue(i, out idx))
                          edge[i].y = idx;
                    }

                    // Point filtering and clamping keep each texel's offset exact, with no
                    // blending between neighbors.
                    Texture2D vmorphTex = new Texture2D(texWidth, texHeight, TextureFormat.RGBAFloat, false);
                    vmorphTex.filterMode = FilterMode.Point;
                    vmorphTex.wrapMode = TextureWrapMode.Clamp;
                    byte[] bytes = new byte[vmorphBuf.Length * 4];
                    // Copies the floats as raw bytes, 16 per texel, which matches RGBAFloat
                    // without mipmaps.
                    Buffer.BlockCopy(vmorphBuf, 0, bytes, 0, bytes.Length);
                    vmorphTex.LoadRawTextureData(bytes);
                    // Builds no mipmaps and makes the texture no longer readable, which drops its
                    // CPU-side copy.
                    vmorphTex.Apply(false, true);
                    foreach (Material m in materials)
                    {
                        // Every material receives the same morph texture.
                        m.SetTexture("_VMorphTex", vmorphTex);
                    }
                    mesh.uv2 = edge;
                    // Passing true makes the mesh no longer readable, so all mesh data must be
                    // assigned before this call.
                    mesh.UploadMeshData(true);

                    // --- MORPH STUFF END ---
                    meshRen.materials = materials;

                    model.m_materials = materials;

				    // --- DISP FRAMES ---
				    {
                        // Display frames are parsed only to reach the rigid bodies; each element's
                        // byte picks the morph index width when nonzero, else the bone index
                        // width.
                        int numDispFrames = reader.ReadInt32();
                        for (int iDispFrame = 0; iDispFrame < numDispFrames; ++iDispFrame)
                        {
                            string dispFrameName = ReadString(reader, encodingIdx);
                            string dispFrameEnglishName = ReadString(reader, encodingIdx);
                            byte isSpecial = reader.ReadByte();

                            int numDispFrameElements = reader.ReadInt32();
                            for (int iDispFrameElement = 0; iDispFrameElement < numDispFrameElements; ++iDispFrameElement)
                            {
                                byte target = reader.ReadByte();
                                int index = ReadIdx(reader, target > 0 ? morphIdxSize : boneIdxSize);
                            }
                        }
                    }

				    // --- RIGID BODIES START ---
				    {
					    // Rigid bodies are kept in a local array; parsing them moves the reader to
					    // the joint section.
					    int rigidBodyCount = reader.ReadInt32();
                        RigidBody[] rigidBodies = new RigidBody[rigidBodyCount];
					    for(int iRigidBody = 0; iRigidBody < rigidBodyCount; iRigidBody++) {
                            RigidBody rb = rigidBodies[iRigidBody] = new RigidBody();
						    rb.name = ReadString(reader, encodingIdx);
						    ReadString(reader, encodingIdx);
						    rb.bone = ReadIdx(reader, boneIdxSize);
						    rb.collisionGroup = reader.ReadByte();
						    rb.collisionMask = reader.ReadUInt16();
						    rb.type = (RigidShapeType)reader.ReadByte();
						    // File order is size, then position, then rotation, with mass read
						    // before the two attenuations.
						    rb.size = ReadVec3(reader);
						    rb.pos = ReadVec3(reader);
						    rb.rot = ReadVec3(reader);
						    rb.mass = reader.ReadSingle();
						    rb.velAttenuation = reader.ReadSingle();
						    rb.rotAttenuation = reader.ReadSingle();
						    rb.restriction = reader.ReadSingle();
						    rb.friction = reader.ReadSingle();
						    rb.kinematicState = (RigidKinematicState)reader.ReadByte();
					    }
				    }
				    // --- RIGID BODIES END ---

				    // --- JOINT START ---
				    {
                        int jointCount = reader.ReadInt32();

                        Joint[] joints = new Joint[jointCount];
					    for(int iJoint = 0; iJoint < jointCount; iJoint++) {
                            Joint joint = joints[iJoint] = new Joint();
                            joint.name = ReadString(reader, encodingIdx);
						    ReadString(reader, encodingIdx);
						    byte jointType = reader.ReadByte();
                            // Any joint type other than 0 ends loading here and returns the model
                            // built so far.
                            if(jointType != 0)
                            {
                                return model;
                            }

                            joint.rigidSrc = ReadIdx(reader, rigidIdxSize);
						    joint.rigidDst = ReadIdx(reader, rigidIdxSize);
						    joint.pos = ReadVec3(reader);
						    joint.rot = ReadVec3(reader);
						    joint.posMin = ReadVec3(reader);
						    joint.posMax = ReadVec3(reader);
						    joint.rotMin = ReadVec3(reader);
						    joint.rotMax = ReadVec3(reader);
						    joint.posSpring = ReadVec3(reader);
						    joint.rotSpring = ReadVec3(reader);
					    }
				    }
				    // --- JOINT END ---

                    mmdModel = model;
                }
            }
            // Reached after the joint section; earlier exits have already returned null or, for a
            // nonzero joint type, the model.
            return mmdModel;
        }

        /// <summary>
        /// Three little-endian floats, read in x, y, z order.
        /// </summary>
        static Vector3 ReadVec3(BinaryReader r)
        {
            Vector3 v;
            v.x = r.ReadSingle();
            v.y = r.ReadSingle();
            v.z = r.ReadSingle();
            return v;
        }

        /// <summary>
        /// Signed reads, so an all-ones value becomes -1, which serves as the "none" marker for
        /// parents and textures; byte 0xFF at width 1 gives -1.
        /// </summary>
        static int ReadIdx(BinaryReader r, int size)
        {
            switch (size)
            {
                case 1:
                    return r.ReadSByte();
                case 2:
                    return r.ReadInt16();
                case 4:
                    return r.ReadInt32();
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Unsigned for widths 1 and 2, so vertex index 200 stored in one byte stays 200 instead of
        /// becoming -56.
        /// </summary>
        static int ReadUIdx(BinaryReader r, int size)
        {
            switch (size)
            {
                case 1:
                    return r.ReadByte();
                case 2:
                    return r.ReadUInt16();
                case 4:
                    return r.ReadInt32();
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads an int32 byte length, then that many bytes as UTF-16 little-endian; length 6
        /// yields three characters. A zero or negative length reads nothing more and returns an
        /// empty string.
        /// </summary>
        static string ReadString(BinaryReader r, int encoding)
        {
            int size = r.ReadInt32();
            if (size <= 0)
                return string.Empty;

            return Encoding.Unicode.GetString(r.ReadBytes(size));
        }

        /// <summary>
        /// Copies length elements starting at offset into a new array; Array.Copy throws if that
        /// range runs past the end of the source.
        /// </summary>
        static T[] Slice<T>(T[] source, int offset, int length)
        {
            T[] slice = new T[length];
            Array.Copy(source, offset, slice, 0, length);
            return slice;
        }
    }
}
