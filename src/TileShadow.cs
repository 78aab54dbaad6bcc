using UnityEngine;

[System.Serializable]
public class TileShadow {
        public Vector2 point1;
        public Vector2 point2;
        public Vector2 point3;

        /// <summary>
        /// area and sign are read by PositionIsInsideTriangle, so call RecalculateArea after
        /// changing any point.
        /// </summary>
        public float area;
        public float sign;

        /** La trasformata parente per il calcolo delle coordinate*/
        public Transform mParentTransform;

        /** Inizializza il TileShadow con la trasformata parente.
         * @param iTransform : riferimento al Transform a cui è "attaccato" l'oggetto
         * */
        public TileShadow(Transform iTransform) {
                mParentTransform = iTransform;
        }
		
        /** Inizializza le variabili del TileShadow copiandole dal TileShadow preso come parametro.
         * @param iTransform : riferimento al Transform a cui è "attaccato" l'oggetto
         * @param iPrototypeShadow : riferimento al TileShadow da cui copiare i valori
         * */
        public TileShadow(Transform iTransform, TileShadow iPrototypeShadow) {
                mParentTransform = iTransform;
                point1 = iPrototypeShadow.point1;
                point2 = iPrototypeShadow.point2;
                point3 = iPrototypeShadow.point3;
                area = iPrototypeShadow.area;
                sign = iPrototypeShadow.sign;
        }

        /** Ricalcola l'area del TileShadow*/
        public void RecalculateArea(){
                // Signed area, positive for counter-clockwise points. For (0,0), (1,0), (0,1) it
                // gives 0.5; swapping the last two gives -0.5.
                area = 0.5f*(-point2.y*point3.x + point1.y*(-point2.x + point3.x) + point1.x*(point2.y - point3.y) + point2.x*point3.y);
                // A zero area counts as positive, so a degenerate triangle contains no position.
                sign = area < 0 ? -1 : 1;
        }
		
        /** Disegna il TileShadow nella vista dell'editor quando il gioco non è in esecuzione
         * */
        public void OnDrawGizmos(){
				if (Application.isPlaying)
						return;
				
                // The points are local to the parent, so the gizmo follows its position, rotation
                // and scale.
                Gizmos.matrix = mParentTransform.localToWorldMatrix;
                Gizmos.color = new Color (0.1f, 0.1f, 0.1f, 0.5f);
                // Each point's y maps to local z, drawing the triangle flat on the local XZ plane.
                Gizmos.DrawLine(new Vector3(point1.x, 0, point1.y), new Vector3(point2.x, 0, point2.y));
                Gizmos.DrawLine(new Vector3(point2.x, 0, point2.y), new Vector3(point3.x, 0, point3.y));
                Gizmos.DrawLine(new Vector3(point3.x, 0, point3.y), new Vector3(point1.x, 0, point1.y));
        }

        /** Controlla se una data posizione rientra nell'area del TileShadow
         * @param iPos : posizione passata
         * */
        public bool PositionIsInsideTriangle(Vector2 iPos){
                // s and t are barycentric weights scaled by twice the area; multiplying by sign
                // makes them positive inside for either winding.
                float s = (point1.y*point3.x - point1.x*point3.y + (point3.y - point1.y)*iPos.x + (point1.x - point3.x)*iPos.y) * sign;
                float t = (point1.x*point2.y - point1.y*point2.x + (point1.y - point2.y)*iPos.x + (point2.x - point1.x)*iPos.y) * sign;
				
                // The strict comparisons exclude points exactly on an edge or vertex.
                return s > 0 && t > 0 && (s + t < (2 * area) * sign);				
        }
}
