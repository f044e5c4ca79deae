#!/bin/bash
# Makes Resource.designer.cs from the resources and the manifest with Debian's aapt
# (apt-get install -y aapt android-framework-res). Re-run it after adding a resource.
# aapt wants lower-case file names: files are copied lower-cased and their ids get back the
# casing of the file name, as Xamarin does.
set -e
RES=$(cd "$(dirname "$0")" && pwd)
MANIFEST="$RES/../Properties/AndroidManifest.xml"
FRAMEWORK=/usr/share/android-framework-res/framework-res.apk
TMP=$(mktemp -d)
trap 'rm -rf "$TMP"' EXIT
mkdir -p "$TMP/res" "$TMP/gen"
# references to file resources are lower-cased too (@anim/slideInUpSlow -> @anim/slideinupslow)
lowerrefs() { sed -E 's#@(anim|animator|drawable|layout|menu|mipmap|raw|xml)/([A-Za-z0-9_]+)#@\1/\L\2#g'; }
lowerrefs < "$MANIFEST" > "$TMP/AndroidManifest.xml"
: > "$TMP/names"
for dir in "$RES"/*/; do
  type=$(basename "$dir")
  mkdir -p "$TMP/res/$type"
  for f in "$dir"*; do
    [ -f "$f" ] || continue
    name=$(basename "$f")
    lower=$name
    [[ $type == values* ]] || lower=$(echo "$name" | tr 'A-Z' 'a-z')
    case "$name" in *.xml) lowerrefs < "$f" > "$TMP/res/$type/$lower";; *) cp "$f" "$TMP/res/$type/$lower";; esac
    [[ $type == values* ]] && continue
    echo "${type%%-*} ${lower%%.*} ${name%%.*}" >> "$TMP/names"
  done
done
aapt package -f -m -J "$TMP/gen" -M "$TMP/AndroidManifest.xml" -S "$TMP/res" -I "$FRAMEWORK"
awk '
  BEGIN {
    split("anim Animation animator Animator array Array attr Attribute bool Boolean color Color dimen Dimension drawable Drawable id Id integer Integer layout Layout menu Menu mipmap Mipmap plurals Plurals raw Raw string String style Style xml Xml", a, " ")
    for (i = 1; i in a; i += 2) cls[a[i]] = a[i + 1]
  }
  FNR == NR { orig[$1 " " $2] = $3; next }
  /public static final class/ { type = $5; if (!(type in cls)) { type = "" ; next }
    if (open) print "\t\t}\n"
    print "\t\tpublic partial class " cls[type] "\n\t\t{"; open = 1; next }
  type != "" && /public static final int [A-Za-z_0-9]+=0x/ {
    split($5, kv, "="); name = kv[1]; sub(/;/, "", kv[2])
    if ((type " " name) in orig) name = orig[type " " name]
    print "\t\t\tpublic const int " name " = " kv[2] ";"
  }
  END { if (open) print "\t\t}" }
' "$TMP/names" $(find "$TMP/gen" -name R.java) > "$TMP/body"
{
  printf '// Made by Resources/make-designer.sh from the resources and Properties/AndroidManifest.xml; do not edit.\n'
  printf 'namespace ObsaNex.Droid\n{\n\tpublic partial class Resource\n\t{\n'
  cat "$TMP/body"
  printf '\t}\n}\n'
} > "$RES/Resource.designer.cs"
echo "wrote $RES/Resource.designer.cs"
