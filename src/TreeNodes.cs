/*
 * Keeps login bookkeeping as an in-memory tree: LoginListModule holds package nodes, each owning
 * products, plus a separate top-level product list. Each ProductNode carries the LoginInfoItem
 * entries recorded against it. ClearAll zeroes login counts and empties login lists across the
 * whole tree but keeps the nodes themselves. ProductNode and PackageNode each reduce their scalar
 * fields to a SHA-512 Base64 string, so two snapshots of a node can be compared as plain strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace UFIDA.U8.Pub.UFServerMgr
{
    /// <summary>
    /// Both lists are public fields, so callers fill them directly; packages reach their products
    /// through PackageNode.ProductList, while ProductList here is a second, separate set.
    /// </summary>
    class LoginListModule
    {
        public List<PackageNode> PackageList;
        public List<ProductNode> ProductList;

        public LoginListModule()
        {
            ProductList = new List<ProductNode>();

            PackageList = new List<PackageNode>();
        }

        /// <summary>
        /// Resets LoginCount on packages and products and clears every product's LoginList; names,
        /// ids, DogID, PackageNum and every AuthCount are left untouched. A product reachable from
        /// both lists is simply reset twice.
        /// </summary>
        public void ClearAll()
        {
            foreach (PackageNode pn in PackageList)
            {
                pn.LoginCount = 0;
                foreach (ProductNode prod in pn.ProductList)
                {
                    prod.LoginCount = 0;
                    prod.LoginList.Clear();
                }
            }

            // Top-level products are not reached through any package, so they need their own pass.
            foreach (ProductNode prod in ProductList)
            {
                prod.LoginCount = 0;
                prod.LoginList.Clear();
            }
        }
    }

    /// <summary>
    /// One product with its login and authorisation counts, a visibility flag, and the logins
    /// counted against it.
    /// </summary>
    class ProductNode
    {
        internal String _dogid = "";
        internal String _name = "";
        private String _id = "";
        private int _LoginCount = 0;
        private int _AuthCount = 0;
        private bool _bShow = true;
        /// <summary>
        /// Starts as an empty list so ClearAll and callers can add or clear without a null check.
        /// </summary>
        private List<LoginInfoItem> _loginList = new List<LoginInfoItem>();

        public String DogID
        {
            get
            {
                return _dogid;
            }
            set
            {
                _dogid = value;
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public String Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public int LoginCount
        {
            get
            {
                return _LoginCount;
            }
            set
            {
                _LoginCount = value;
            }
        }

        public int AuthCount
        {
            get
            {
                return _AuthCount;
            }
            set
            {
                _AuthCount = value;
            }
        }

        public bool bShow
        {
            get
            {
                return _bShow;
            }
            set
            {
                _bShow = value;
            }
        }

        public List<LoginInfoItem> LoginList
        {
            get
            {
                return _loginList;
            }
            set
            {
                _loginList = value;
            }
        }

        /// <summary>
        /// Leaves the defaults: empty strings, zero counts, bShow true and an empty login list.
        /// </summary>
        public ProductNode() : base()
        { }

        public ProductNode(String id, String name, String dogid, int loginCount, int authCount, Boolean bshow)
        {
            _id = id;
            _name = name;
            _dogid = dogid;
            _LoginCount = loginCount;
            _AuthCount = authCount;
            _bShow = bshow;
        }

        /// <summary>
        /// Joins Id, DogID, Name, LoginCount, AuthCount and bShow with no separator, using "True"
        /// or "False" for the flag. It encodes that text as UTF-16 and returns the 64-byte SHA-512
        /// digest as an 88-character Base64 string. LoginList is not part of the input, so adding a
        /// login changes the result only if LoginCount changes too.
        /// </summary>
        public string GetHashStr()
        {
            string str = string.Format("{0}{1}{2}{3}{4}{5}", this.Id, this.DogID, this.Name, this.LoginCount, this.AuthCount, this.bShow);
            // UnicodeEncoding.GetBytes emits little-endian UTF-16 with no byte-order mark, so
            // equal field values always give equal bytes.
            System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
            byte[] dataToHash = ByteConverter.GetBytes(str);
            System.Security.Cryptography.SHA512Managed sha512 = new System.Security.Cryptography.SHA512Managed();
            return Convert.ToBase64String(sha512.ComputeHash(dataToHash));
        }

    }

    /// <summary>
    /// A numbered package under a DogID, with its own counts and the products it contains.
    /// </summary>
    class PackageNode
    {
        internal String _dogid = "";
        internal String _name = "";
        private int _packageNum = 0;
        private int _loginCount = 0;
        private int _authCount = 0;
        private List<ProductNode> _productList = new List<ProductNode>();

        public String DogID
        {
            get
            {
                return _dogid;
            }
            set
            {
                _dogid = value;
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public int PackageNum
        {
            get
            {
                return _packageNum;
            }
            set
            {
                _packageNum = value;
            }
        }

        public int LoginCount
        {
            get
            {
                return _loginCount;
            }
            set
            {
                _loginCount = value;
            }
        }

        public int AuthCount
        {
            get
            {
                return _authCount;
            }
            set
            {
                _authCount = value;
            }
        }

        public List<ProductNode> ProductList
        {
            get
            {
                return _productList;
            }
            set
            {
                _productList = value;
            }
        }

        /// <summary>
        /// There is no parameterless constructor, so every package must be created with all five
        /// values.
        /// </summary>
        public PackageNode(String dogid, int packageNum, String name, int logincount, int authcount) : base()
        {
            _dogid = dogid;
            _packageNum = packageNum;
            _name = name;
            _loginCount = logincount;
            _authCount = authcount;
        }

        /// <summary>
        /// Uses the same scheme as ProductNode.GetHashStr over DogID, PackageNum, Name, LoginCount
        /// and AuthCount. Nested products are not included, so changing a product leaves the
        /// package hash as it was.
        /// </summary>
        public string GetHashStr()
        {
            string str = string.Format("{0}{1}{2}{3}{4}", this.DogID, this.PackageNum, this.Name, this.LoginCount, this.AuthCount);
            System.Text.UnicodeEncoding ByteConverter = new System.Text.UnicodeEncoding();
            byte[] dataToHash = ByteConverter.GetBytes(str);
            System.Security.Cryptography.SHA512Managed sha512 = new System.Security.Cryptography.SHA512Managed();
            return Convert.ToBase64String(sha512.ComputeHash(dataToHash));
        }

    }

    /// <summary>
    /// One recorded login, with its identifiers, demo and counting flags, and a duration field that
    /// also carries an exception marker.
    /// </summary>
    class LoginInfoItem
    {
        private String _clientId = "";
        private String _subid = "";
        private String _taskid = "";
        /// <summary>
        /// The value -1 is the marker read by bInException; any other value is stored as given.
        /// </summary>
        private int _inExceptDuring = 0;
        private bool _bDemo = false;
        private int _packageNum = 0;
        /// <summary>
        /// Defaults to true, so an item built with the parameterless constructor is counted.
        /// </summary>
        private bool _bCount = true;

        public String ClientId
        {
            get
            {
                return _clientId;
            }
            set
            {
                _clientId = value;  
            }
        }

        public String SubId
        {
            get
            {
                return _subid;
            }
            set
            {
                _subid = value;
            }
        }

        public String TaskId
        {
            get
            {
                return _taskid;
            }
            set
            {
                _taskid = value;
            }
        }

        public int InExceptDuring
        {
            get
            {
                return _inExceptDuring;
            }
            set
            {
                _inExceptDuring = value;
            }
        }

        /// <summary>
        /// True only when InExceptDuring is exactly -1; zero and positive values give false.
        /// </summary>
        public Boolean bInException
        {
            get
            {
                if (-1 == _inExceptDuring)
                {
                    return true;
                }
                return false;
            }
        }

        public bool bDemo
        {
            get
            {
                return _bDemo;
            }
            set
            {
                _bDemo = value;
            }
        }

        public int PackageNum
        {
            get
            {
                return _packageNum;
            }
            set
            {
                _packageNum = value;
            }
        }

        public Boolean bCount
        {
            get
            {
                return _bCount;
            }
            set
            {
                _bCount = value;
            }
        }

        public LoginInfoItem() : base() { }

        /// <summary>
        /// The last four arguments mix ints and bools (exceptDuring, bdemo, packnum, bcount), so
        /// positional calls must keep this order.
        /// </summary>
        public LoginInfoItem(String clientid, String subid, String taskid, int exceptDuring, bool bdemo, int packnum, bool bcount)
        {
            _clientId = clientid;
            _subid = subid;
            _taskid = taskid;
            _inExceptDuring = exceptDuring;
            _bDemo = bdemo;
            _bCount = bcount;
            _packageNum = packnum;
        }
    }
}
