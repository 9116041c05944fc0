#pragma warning disable 1591

namespace DengjiURL
{
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class WZURL
    {
        
        private string uRLField;
        
        private string codeField;
        
        private string keyWordField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string URL
        {
            get
            {
                return this.uRLField;
            }
            set
            {
                this.uRLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string code
        {
            get
            {
                return this.codeField;
            }
            set
            {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string keyWord
        {
            get
            {
                return this.keyWordField;
            }
            set
            {
                this.keyWordField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class Result
    {
        
        private bool succesField;
        
        private string errStringField;
        
        private string resultField;
        
        private string result2Field;
        
        private int max1Field;
        
        private int max2Field;
        
        private double lastVebField;
        
        private string downURLField;
        
        private int max3Field;
        
        private string max4Field;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool succes
        {
            get
            {
                return this.succesField;
            }
            set
            {
                this.succesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string errString
        {
            get
            {
                return this.errStringField;
            }
            set
            {
                this.errStringField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string result
        {
            get
            {
                return this.resultField;
            }
            set
            {
                this.resultField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string result2
        {
            get
            {
                return this.result2Field;
            }
            set
            {
                this.result2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public int max1
        {
            get
            {
                return this.max1Field;
            }
            set
            {
                this.max1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int max2
        {
            get
            {
                return this.max2Field;
            }
            set
            {
                this.max2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public double lastVeb
        {
            get
            {
                return this.lastVebField;
            }
            set
            {
                this.lastVebField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string downURL
        {
            get
            {
                return this.downURLField;
            }
            set
            {
                this.downURLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public int max3
        {
            get
            {
                return this.max3Field;
            }
            set
            {
                this.max3Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string max4
        {
            get
            {
                return this.max4Field;
            }
            set
            {
                this.max4Field = value;
            }
        }
    }
}

#pragma warning restore 1591
