/*
 * Shows the brush cursor and a two-point line for the current stroke segment, switching between
 * the valid and invalid brush visuals. Move places the brush, draws the line from the previous
 * position once a stroke is underway, and starts the stroke on its first call. Stop hides
 * everything and collapses the line. EvalBrushSize turns the line width into a fraction of an area
 * and a size in logical units.
 */
using UnityEngine;

namespace alsanor.switchcraft
{
    public class TextureMaskBrush : MonoBehaviour
    {
        public GameObject validBrush;
        public GameObject invalidBrush;
        public LineRenderer lineRenderer;
        public Vector2 SizeRatio { get; private set; }
        public int x { get; private set; }
        public int y { get; private set; }
        private bool is_valid;
        private Vector3 _lastPosition;
        private bool _brushing = false;

        protected void Awake()
        {
            lineRenderer.positionCount = 2;
            Stop();
        }

        public void EvalBrushSize(Vector3 min, Vector3 max, int logicWidth, int logicHeight)
        {
            // For example, a width of 0.5 over an area 10 units wide gives a ratio of 0.05, and
            // with a logical width of 200 that is 10.
            SizeRatio = new Vector2(
                lineRenderer.widthMultiplier / (max.x - min.x),
                lineRenderer.widthMultiplier / (max.y - min.y));
            x = Mathf.RoundToInt(logicWidth * SizeRatio.x);
            y = Mathf.RoundToInt(logicHeight * SizeRatio.y);
        }
        
        public void Move(Vector3 position, bool valid)
        {
            if (valid && !validBrush.activeSelf)
            {
                validBrush.SetActive(true);
                invalidBrush.SetActive(false);
            }

            if (!valid && !invalidBrush.activeSelf)
            {
                validBrush.SetActive(false);
                invalidBrush.SetActive(true);
            }
            
            transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
            // On the first Move after Stop the line is not set, so no segment is drawn from where
            // the previous stroke ended.
            if (_brushing)
            {
                lineRenderer.SetPosition(0, _lastPosition);
                lineRenderer.SetPosition(1, position);
            }

            _lastPosition = position;
            if (!_brushing)
            {
                lineRenderer.gameObject.SetActive(true);
                _brushing = true;
            }
        }

        public void Stop()
        {
            lineRenderer.gameObject.SetActive(false);
            // Both ends are moved to the same point, so the line has zero length when it is shown
            // again.
            var pos = new Vector3(-10f, -10f, 0f);
            lineRenderer.SetPosition(0, pos);
            lineRenderer.SetPosition(1, pos);
            validBrush.SetActive(false);
            invalidBrush.SetActive(false);
            _brushing = false;
        }
    }
}
