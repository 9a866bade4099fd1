/* Stand-in for bgtandroid's reuse helpers of a scrolled list of rows: arr holds the rows' start offsets in
 * ascending order; index sets are ascending arrays of row indexes (malloc'd when returned). */
#include <stdlib.h>

/* the row that holds offset y: the last row starting at or before it; -1 above the first row */
int reuse_getValueIndex(float y, const float *arr, int length)
{
    int lo = 0, hi = length - 1, found = -1;
    while (lo <= hi) {
        int mid = (lo + hi) / 2;
        if (arr[mid] <= y) { found = mid; lo = mid + 1; }
        else hi = mid - 1;
    }
    return found;
}

/* the rows seen in the window [y, y + size) */
int *reuse_createArr(float y, const float *arr, int length, float size, int *outLen)
{
    int first = reuse_getValueIndex(y, arr, length), n = 0;
    int *out = malloc((length > 0 ? length : 1) * sizeof(int));
    if (first < 0) first = 0;
    for (int i = first; i < length && arr[i] < y + size; i++) out[n++] = i;
    if (outLen) *outLen = n;
    return out;
}

/* merges two ascending sets; with out NULL it only counts */
static int merge(const int *a, int na, const int *b, int nb, int *out)
{
    int i = 0, j = 0, n = 0;
    while (i < na || j < nb) {
        int v;
        if (j == nb || (i < na && a[i] < b[j])) v = a[i++];
        else if (i == na || b[j] < a[i]) v = b[j++];
        else { v = a[i++]; j++; }
        if (out) out[n] = v;
        n++;
    }
    return n;
}

int reuse_calUnionLength(const int *preArr, int preLength, const int *curArr, int curLength)
{
    return merge(preArr, preLength, curArr, curLength, NULL);
}

int *reuse_calUnionArr(const int *preArr, int preLength, const int *curArr, int curLength, int *outLen)
{
    int *out = malloc((preLength + curLength > 0 ? preLength + curLength : 1) * sizeof(int));
    int n = merge(preArr, preLength, curArr, curLength, out);
    if (outLen) *outLen = n;
    return out;
}

int reuse_isEqual(const int *arr1, int length1, const int *arr2, int length2)
{
    if (length1 != length2) return 0;
    for (int i = 0; i < length1; i++)
        if (arr1[i] != arr2[i]) return 0;
    return 1;
}
