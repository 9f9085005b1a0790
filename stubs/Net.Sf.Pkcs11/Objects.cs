// Stand-in for the .NET PKCS#11 wrapper that 002_CyveZa was written against (see Wrapper.cs).
// This file: token objects and their attributes. An attribute goes into a template once a value is set;
// objects read from the token get every attribute the token lets them read.
using System.Collections.Generic;
using System.Linq;
using Net.Pkcs11Interop.HighLevelAPI;
using Net.Pkcs11Interop.HighLevelAPI.Factories;
using Net.Sf.Pkcs11.Wrapper;

namespace Net.Sf.Pkcs11.Objects
{
    public abstract class P11Attribute
    {
        protected P11Attribute(CKA type)
        {
            Type = type;
        }

        public CKA Type { get; }

        internal abstract bool IsAssigned { get; }

        internal abstract IObjectAttribute ToInterop(IObjectAttributeFactory factory);

        internal abstract void Read(IObjectAttribute attribute);
    }

    public class ByteArrayAttribute : P11Attribute
    {
        public ByteArrayAttribute(CKA type) : base(type) { }

        public byte[] Value { get; set; }

        public byte[] Encode() => Value;

        internal override bool IsAssigned => Value != null;

        internal override IObjectAttribute ToInterop(IObjectAttributeFactory factory) => factory.Create((ulong)Type, Value);

        internal override void Read(IObjectAttribute attribute) => Value = attribute.GetValueAsByteArray();
    }

    public class CharArrayAttribute : P11Attribute
    {
        public CharArrayAttribute(CKA type) : base(type) { }

        public char[] Value { get; set; }

        internal override bool IsAssigned => Value != null;

        internal override IObjectAttribute ToInterop(IObjectAttributeFactory factory) => factory.Create((ulong)Type, new string(Value));

        internal override void Read(IObjectAttribute attribute) => Value = attribute.GetValueAsString().ToCharArray();
    }

    public class BooleanAttribute : P11Attribute
    {
        bool? _value;

        public BooleanAttribute(CKA type) : base(type) { }

        public bool Value { get => _value ?? false; set => _value = value; }

        internal override bool IsAssigned => _value.HasValue;

        internal override IObjectAttribute ToInterop(IObjectAttributeFactory factory) => factory.Create((ulong)Type, Value);

        internal override void Read(IObjectAttribute attribute) => Value = attribute.GetValueAsBool();
    }

    /// <summary>
    /// A CK_ULONG attribute, held as uint.
    /// </summary>
    public class UIntAttribute : P11Attribute
    {
        uint? _value;

        public UIntAttribute(CKA type) : base(type) { }

        public uint Value { get => _value ?? 0; set => _value = value; }

        internal override bool IsAssigned => _value.HasValue;

        internal override IObjectAttribute ToInterop(IObjectAttributeFactory factory) => factory.Create((ulong)Type, (ulong)Value);

        internal override void Read(IObjectAttribute attribute) => Value = (uint)attribute.GetValueAsUlong();
    }

    public class ObjectClassAttribute : UIntAttribute
    {
        public ObjectClassAttribute() : base(CKA.CLASS) { }

        public ObjectClassAttribute(CKO objectType) : this()
        {
            ObjectType = objectType;
        }

        public CKO ObjectType { get => (CKO)Value; set => Value = (uint)value; }
    }

    public class KeyTypeAttribute : UIntAttribute
    {
        public KeyTypeAttribute() : base(CKA.KEY_TYPE) { }

        public KeyTypeAttribute(CKK keyType) : this()
        {
            KeyType = keyType;
        }

        public CKK KeyType { get => (CKK)Value; set => Value = (uint)value; }
    }

    public class P11Object
    {
        protected P11Object(CKO objectClass)
        {
            Class = new ObjectClassAttribute(objectClass);
        }

        public ObjectClassAttribute Class { get; }

        internal IObjectHandle Handle { get; set; }

        internal IEnumerable<P11Attribute> Attributes =>
            GetType().GetProperties().Select(p => p.GetValue(this)).OfType<P11Attribute>();

        /// <summary>
        /// The object that stands for a token object of this class, key type and certificate type.
        /// </summary>
        internal static P11Object Create(CKO objectClass, CKK? keyType, CKC? certificateType)
        {
            switch (objectClass)
            {
                case CKO.PRIVATE_KEY:
                    return keyType == CKK.RSA ? new RSAPrivateKey() : keyType == CKK.EC ? new ECCPrivateKey() : new PrivateKey();
                case CKO.PUBLIC_KEY:
                    return keyType == CKK.RSA ? new RSAPublicKey() : keyType == CKK.EC ? new ECCPublicKey() : new PublicKey();
                case CKO.SECRET_KEY when keyType == CKK.AES:
                    return new AesSecretKey();
                case CKO.CERTIFICATE when certificateType == CKC.X_509:
                    return new X509PublicKeyCertificate();
                case CKO.SLOT:
                    return new Slot();
                default:
                    return new Storage(objectClass);
            }
        }
    }

    public class Storage : P11Object
    {
        internal protected Storage(CKO objectClass) : base(objectClass) { }

        public BooleanAttribute Token { get; } = new BooleanAttribute(CKA.TOKEN);
        public BooleanAttribute Private { get; } = new BooleanAttribute(CKA.PRIVATE);
        public BooleanAttribute Modifiable { get; } = new BooleanAttribute(CKA.MODIFIABLE);
        public CharArrayAttribute Label { get; } = new CharArrayAttribute(CKA.LABEL);
    }

    public class Key : Storage
    {
        protected Key(CKO objectClass) : base(objectClass) { }

        public KeyTypeAttribute KeyType { get; } = new KeyTypeAttribute();
        public ByteArrayAttribute Id { get; } = new ByteArrayAttribute(CKA.ID);
        public BooleanAttribute Derive { get; } = new BooleanAttribute(CKA.DERIVE);
        public BooleanAttribute Local { get; } = new BooleanAttribute(CKA.LOCAL);
    }

    public class PublicKey : Key
    {
        public PublicKey() : base(CKO.PUBLIC_KEY) { }

        public ByteArrayAttribute Subject { get; } = new ByteArrayAttribute(CKA.SUBJECT);
        public BooleanAttribute Encrypt { get; } = new BooleanAttribute(CKA.ENCRYPT);
        public BooleanAttribute Verify { get; } = new BooleanAttribute(CKA.VERIFY);
        public BooleanAttribute VerifyRecover { get; } = new BooleanAttribute(CKA.VERIFY_RECOVER);
        public BooleanAttribute Wrap { get; } = new BooleanAttribute(CKA.WRAP);
    }

    public class RSAPublicKey : PublicKey
    {
        public RSAPublicKey()
        {
            KeyType.KeyType = CKK.RSA;
        }

        public ByteArrayAttribute Modulus { get; } = new ByteArrayAttribute(CKA.MODULUS);
        public UIntAttribute ModulusBits { get; } = new UIntAttribute(CKA.MODULUS_BITS);
        public ByteArrayAttribute PublicExponent { get; } = new ByteArrayAttribute(CKA.PUBLIC_EXPONENT);
    }

    public class ECCPublicKey : PublicKey
    {
        public ECCPublicKey()
        {
            KeyType.KeyType = CKK.EC;
        }

        public ByteArrayAttribute Params { get; } = new ByteArrayAttribute(CKA.EC_PARAMS);
        public ByteArrayAttribute EcPoint { get; } = new ByteArrayAttribute(CKA.EC_POINT);
    }

    public class PrivateKey : Key
    {
        public PrivateKey() : base(CKO.PRIVATE_KEY) { }

        public ByteArrayAttribute Subject { get; } = new ByteArrayAttribute(CKA.SUBJECT);
        public BooleanAttribute Sensitive { get; } = new BooleanAttribute(CKA.SENSITIVE);
        public BooleanAttribute Decrypt { get; } = new BooleanAttribute(CKA.DECRYPT);
        public BooleanAttribute Sign { get; } = new BooleanAttribute(CKA.SIGN);
        public BooleanAttribute SignRecover { get; } = new BooleanAttribute(CKA.SIGN_RECOVER);
        public BooleanAttribute UnWrap { get; } = new BooleanAttribute(CKA.UNWRAP);
        public BooleanAttribute Extractable { get; } = new BooleanAttribute(CKA.EXTRACTABLE);
        public BooleanAttribute AlwaysSensitive { get; } = new BooleanAttribute(CKA.ALWAYS_SENSITIVE);
        public BooleanAttribute NeverExtractable { get; } = new BooleanAttribute(CKA.NEVER_EXTRACTABLE);
    }

    public class RSAPrivateKey : PrivateKey
    {
        public RSAPrivateKey()
        {
            KeyType.KeyType = CKK.RSA;
        }

        public ByteArrayAttribute Modulus { get; } = new ByteArrayAttribute(CKA.MODULUS);
    }

    public class ECCPrivateKey : PrivateKey
    {
        public ECCPrivateKey()
        {
            KeyType.KeyType = CKK.EC;
        }
    }

    public class AesSecretKey : Key
    {
        public AesSecretKey() : base(CKO.SECRET_KEY)
        {
            KeyType.KeyType = CKK.AES;
        }

        public UIntAttribute ValueLength { get; } = new UIntAttribute(CKA.VALUE_LEN);
        public BooleanAttribute Encrypt { get; } = new BooleanAttribute(CKA.ENCRYPT);
        public BooleanAttribute Wrap { get; } = new BooleanAttribute(CKA.WRAP);
        public BooleanAttribute Unwrap { get; } = new BooleanAttribute(CKA.UNWRAP);
    }

    public class X509PublicKeyCertificate : Storage
    {
        public X509PublicKeyCertificate() : base(CKO.CERTIFICATE) { }

        public UIntAttribute CertificateType { get; } = new UIntAttribute(CKA.CERTIFICATE_TYPE);
        public ByteArrayAttribute Subject { get; } = new ByteArrayAttribute(CKA.SUBJECT);
        public ByteArrayAttribute Issuer { get; } = new ByteArrayAttribute(CKA.ISSUER);
        public ByteArrayAttribute SerialNumber { get; } = new ByteArrayAttribute(CKA.SERIAL_NUMBER);
        public ByteArrayAttribute Value { get; } = new ByteArrayAttribute(CKA.VALUE);
    }

    /// <summary>
    /// The vendor's HSM partition object (see CKO.SLOT).
    /// </summary>
    public class Slot : Storage
    {
        public Slot() : base(CKO.SLOT) { }

        public UIntAttribute Slot_Id { get; } = new UIntAttribute(CKA.SLOT_ID);
    }
}
