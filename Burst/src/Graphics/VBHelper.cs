/*
 * Rebuilds a vertex buffer's bytes under a new vertex declaration. Each source element is matched
 * to a target element with the same usage, usage index and format, within the chosen source and
 * target streams. The matched element's bytes are then copied to the target offset for every
 * vertex. Target bytes with no source match stay zero. The shorter overloads use stream 0 or write
 * the new buffer back through ref.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;


namespace Burst.Graphics {
    public sealed class VBHelper {

        /// <summary>
        /// The private constructor means the class is never instantiated; every member is static.
        /// </summary>
        private VBHelper() { }

        public static void ConvertVB(ref VertexBuffer vb, VertexDeclaration fromDecl, VertexDeclaration toDecl) {
            ConvertVB (ref vb, fromDecl, 0, toDecl, 0);
        }

        public static void ConvertVB(ref VertexBuffer vb, VertexDeclaration fromDecl, int fromStreamIndex, VertexDeclaration toDecl, int toStreamIndex) {
            // The caller's reference is replaced by the newly made buffer.
            vb = ConvertVB (vb, fromDecl, fromStreamIndex, toDecl, toStreamIndex);
        }

        public static VertexBuffer ConvertVB(VertexBuffer vb, VertexDeclaration fromDecl, VertexDeclaration toDecl) {
            return ConvertVB (vb, fromDecl, 0, toDecl, 0);
        }

        public static VertexBuffer ConvertVB(VertexBuffer vb, VertexDeclaration fromDecl, int fromStreamIndex, VertexDeclaration toDecl, int toStreamIndex) {
            // order the vertex streams
            byte[] originalDataBuffer = new byte[vb.SizeInBytes];
            vb.GetData(originalDataBuffer);
            // For example, 960 bytes with a 32-byte source stride give 30 vertices.
            int amountOfVertices = vb.SizeInBytes / fromDecl.GetVertexStrideSize(fromStreamIndex);
            var streammap = new List<int>();
            for (int e = 0; e < fromDecl.GetVertexElements().Length; e++) {
                VertexElement v = fromDecl.GetVertexElements()[e];
                bool found = false;
                int dest;
                for (dest = 0; dest < toDecl.GetVertexElements().Length; dest++) {
                    VertexElement test = toDecl.GetVertexElements()[dest];
                    // A source element in any stream but fromStreamIndex never matches, so it maps
                    // to -1.
                    if (v.Stream == fromStreamIndex && test.Stream == toStreamIndex && v.VertexElementUsage == test.VertexElementUsage && v.UsageIndex == test.UsageIndex && v.VertexElementFormat == test.VertexElementFormat) {
                        found = true;
                        break;
                    }
                }

                // The map's index i lines up with source element i, and -1 marks an element that
                // is not copied.
                if (found) {
                    streammap.Add(dest);
                } else {
                    streammap.Add(-1);
                }
            }


            int newVertexStreamSize = amountOfVertices * toDecl.GetVertexStrideSize(toStreamIndex);
            byte[] orderedDataBuffer = new byte[newVertexStreamSize];
            int newVSsize = toDecl.GetVertexStrideSize(toStreamIndex);
            int vSsize = fromDecl.GetVertexStrideSize(fromStreamIndex);
            for (int i = 0; i < streammap.Count; i++) {
                int dest = streammap[i];
                if (dest != -1) {
                    VertexElement sourceElement = fromDecl.GetVertexElements()[i];
                    VertexElement destElement = toDecl.GetVertexElements()[dest];
                    for (int v = 0; v < amountOfVertices; v++) {
                        // The byte count is the source element's size, measured as the gap to the
                        // next element.
                        for (int b = 0; b < GetVertexElementSize(fromDecl, i); b++) {
                            // For example, vertex 2 with a target stride of 24 and a target offset
                            // of 12 writes from byte 60.
                            orderedDataBuffer[v * newVSsize + destElement.Offset + b] = originalDataBuffer[v * vSsize + sourceElement.Offset + b];
                        }
                    }
                }
            }
            VertexBuffer ret = new VertexBuffer(vb.GraphicsDevice, amountOfVertices * toDecl.GetVertexStrideSize(toStreamIndex), BufferUsage.None);
            ret.SetData(orderedDataBuffer);

            return ret;
        }



        /// <summary>
        /// An element's size is the distance to the next element in the same stream, or to the
        /// stream's stride if it is last. With offsets 0 and 12 and a stride of 32, the sizes are
        /// 12 and 20. An index out of range gives 0.
        /// </summary>
        public static int GetVertexElementSize(VertexDeclaration decl, int elementIndex) {
            int ret = 0;
            VertexElement[] list = decl.GetVertexElements();
            if (list.Length > elementIndex) {
                VertexElement e = list[elementIndex];
                int nextElement = -1;
                if (list.Length > elementIndex + 1) {
                    VertexElement nexte = list[elementIndex + 1];
                    if (nexte.Stream == e.Stream) {
                        nextElement = elementIndex + 1;
                    }
                }
                if (nextElement != -1) {
                    ret = list[nextElement].Offset - e.Offset;
                } else {
                    ret = decl.GetVertexStrideSize(e.Stream) - e.Offset;
                }
            }
            return ret;
        }
    }
}
