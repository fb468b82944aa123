// Stand-in for Unity UI Extensions' HorizontalScrollSnap (UnityEngine.UI.Extensions): its pages are its children.
// The host drags it a page at a time; the drag reports its progress, then the release settles on the page.
using System;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public Action<int, int, int> OnScrollDrag = (currentPage, targetPage, percent) => { };
        public Action<int> OnChangePage = (page) => { };

        public int CurrentPage { get; private set; }

        // A drag of one page towards the next (+1) or the previous (-1): percent goes from 100 to 0 as the
        // target page comes in, then the release finishes the move there.
        public void Drag(int pages)
        {
            if (!gameObject.activeInHierarchy) return;
            int target = Mathf.Clamp(CurrentPage + pages, 0, transform.childCount - 1);
            for (int percent = 100; percent >= 0; percent -= 25) OnScrollDrag(CurrentPage, target, percent);
            CurrentPage = target;
            OnChangePage(target);
        }
    }
}
