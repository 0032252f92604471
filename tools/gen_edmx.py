#!/usr/bin/env python3
"""Writes src/DBEntities.edmx and src/Database/schema.sql from the entity classes of src/.

Every DbSet of DBEntities.edmx.Context.cs becomes an entity; its columns are the class's
auto-properties (lists are not columns). The key is ID, else the one named in KEYS, else the first *ID
property; a long key is an identity column. Sets named vw_/vwh_ are views (src/Database/views.sql
defines them); every other set is a table of schema.sql.
Run: python3 tools/gen_edmx.py (from the repository root)."""
import os, re
src = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src')
ctx = open(os.path.join(src, 'DBEntities.edmx.Context.cs')).read()
sets = re.findall(r'DbSet<(\w+)>', ctx)
CLR = {'string': ('String', 'nvarchar'), 'long': ('Int64', 'integer'), 'int': ('Int32', 'int'),
       'decimal': ('Decimal', 'decimal'), 'double': ('Double', 'real'), 'DateTime': ('DateTime', 'datetime'),
       'System.DateTime': ('DateTime', 'datetime'), 'bool': ('Boolean', 'bit')}
def props(name):
    text = open(os.path.join(src, name + '.cs'), encoding='utf-8-sig').read()
    out = []
    for t, p in re.findall(r'public ([\w.<>?]+) (\w+) \{ get; set; \}', text):
        if t.startswith('List<'): continue
        m = re.match(r'Nullable<([\w.]+)>$', t) or re.match(r'([\w.]+)\?$', t)
        nullable = bool(m) or t == 'string'
        base = m.group(1) if m else t
        out.append((p, CLR[base], nullable))
    return out
KEYS = {'vw_Customer': 'CustomerID'}
def key(name, ps):
    names = [p for p, _, _ in ps]
    return 'ID' if 'ID' in names else KEYS.get(name) or next(p for p in names if p.endswith('ID'))
csdl, ssdl, msl, sql = [], [], [], []
for s in sets:
    ps = props(s); k = key(s, ps)
    view = s.startswith('vw')
    ident = dict((p, t) for p, t, _ in ps)[k][0] == 'Int64' and not view
    ce = ['    <EntityType Name="%s">' % s, '      <Key><PropertyRef Name="%s" /></Key>' % k]
    se = list(ce)
    cols = []
    for p, (ct, st), nullable in ps:
        nn = '' if (nullable and p != k) else ' Nullable="false"'
        facet = ' Precision="38" Scale="18"' if ct == 'Decimal' else ''
        sg = ' annotation:StoreGeneratedPattern="Identity"' if (p == k and ident) else ''
        ce.append('      <Property Name="%s" Type="%s"%s%s%s />' % (p, ct, nn, facet, sg))
        se.append('      <Property Name="%s" Type="%s"%s%s%s />' % (p, st, nn, facet, ' StoreGeneratedPattern="Identity"' if sg else ''))
        if p == k and ident: cols.append('    "%s" INTEGER PRIMARY KEY AUTOINCREMENT' % p)
        elif p == k: cols.append('    "%s" %s NOT NULL PRIMARY KEY' % (p, st))
        else: cols.append('    "%s" %s%s' % (p, st, ' NOT NULL' if nn else ''))
    csdl.append('\n'.join(ce + ['    </EntityType>']))
    ssdl.append('\n'.join(se + ['    </EntityType>']))
    msl.append('        <EntitySetMapping Name="%s"><EntityTypeMapping TypeName="DBModel.%s"><MappingFragment StoreEntitySet="%s">\n%s\n        </MappingFragment></EntityTypeMapping></EntitySetMapping>'
               % (s, s, s, '\n'.join('          <ScalarProperty Name="%s" ColumnName="%s" />' % (p, p) for p, _, _ in ps)))
    if not view:
        sql.append('CREATE TABLE "%s" (\n%s\n);' % (s, ',\n'.join(cols)))
edmx = '''<?xml version="1.0" encoding="utf-8"?>
<!-- Made by tools/gen_edmx.py from the entity classes; run it again after changing one. -->
<edmx:Edmx Version="3.0" xmlns:edmx="http://schemas.microsoft.com/ado/2009/11/edmx">
  <edmx:Runtime>
    <edmx:StorageModels>
  <Schema Namespace="DBModel.Store" Provider="System.Data.SQLite" ProviderManifestToken="data source=x" Alias="Self" xmlns:store="http://schemas.microsoft.com/ado/2007/12/edm/EntityStoreSchemaGenerator" xmlns="http://schemas.microsoft.com/ado/2009/11/edm/ssdl">
%s
    <EntityContainer Name="DBModelStoreContainer">
%s
    </EntityContainer>
  </Schema>
    </edmx:StorageModels>
    <edmx:ConceptualModels>
  <Schema Namespace="DBModel" Alias="Self" annotation:UseStrongSpatialTypes="false" xmlns:annotation="http://schemas.microsoft.com/ado/2009/02/edm/annotation" xmlns="http://schemas.microsoft.com/ado/2009/11/edm">
    <EntityContainer Name="DBEntities" annotation:LazyLoadingEnabled="true">
%s
    </EntityContainer>
%s
  </Schema>
    </edmx:ConceptualModels>
    <edmx:Mappings>
  <Mapping Space="C-S" xmlns="http://schemas.microsoft.com/ado/2009/11/mapping/cs">
    <EntityContainerMapping StorageEntityContainer="DBModelStoreContainer" CdmEntityContainer="DBEntities">
%s
    </EntityContainerMapping>
  </Mapping>
    </edmx:Mappings>
  </edmx:Runtime>
  <edmx:Designer xmlns="http://schemas.microsoft.com/ado/2009/11/edmx">
    <edmx:Connection>
      <DesignerInfoPropertySet>
        <DesignerProperty Name="MetadataArtifactProcessing" Value="EmbedInOutputAssembly" />
      </DesignerInfoPropertySet>
    </edmx:Connection>
  </edmx:Designer>
</edmx:Edmx>
''' % ('\n'.join(ssdl),
       '\n'.join('      <EntitySet Name="%s" EntityType="Self.%s" store:Type="%s" Table="%s" />' % (s, s, 'Views' if s.startswith('vw') else 'Tables', s) for s in sets),
       '\n'.join('      <EntitySet Name="%s" EntityType="DBModel.%s" />' % (s, s) for s in sets),
       '\n'.join(csdl), '\n'.join(msl))
open(os.path.join(src, 'DBEntities.edmx'), 'w').write(edmx)
os.makedirs(os.path.join(src, 'Database'), exist_ok=True)
open(os.path.join(src, 'Database', 'schema.sql'), 'w').write('-- Tables of DBEntities, made by tools/gen_edmx.py.\n\n' + '\n\n'.join(sql) + '\n')
print(len(sets), 'sets')
