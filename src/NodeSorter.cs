/*
 * Orders TreeNode objects by their display text through the non-generic IComparer interface.
 */
using System.Windows.Forms;
using System.Collections;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Net.Security;
using System.Security;
namespace UFIDA.U8.Pub.UFServerMgr
{
    class NodeSorter : System.Collections.IComparer
    {
        public int Compare(object x, object y)
        {
            TreeNode tx = x as TreeNode;
            TreeNode ty = y as TreeNode;
            // The comparison is culture-sensitive, and a null Text sorts before any other text.
            return string.Compare(tx.Text, ty.Text);
        }
    }
}
