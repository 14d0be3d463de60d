#!/usr/bin/env python3
"""Drops from protoc/grpc_csharp_plugin output the top-level types that the part's own sources already declare.

Usage: trim.py <source-dir-of-the-part> <output-dir> <generated .cs files...>
Every *.cs under <source-dir> outside <output-dir> is scanned for type declarations; a generated top-level type
(class, enum) with the same name is left out, and a generated file left with no type at all is not written.
"""
import os, re, sys

DECL = re.compile(r'^\s*(?:(?:public|internal|private|protected|static|sealed|abstract|partial)\s+)*(?:class|enum|struct|record)\s+(\w+)', re.M)
TOP = re.compile(r'^  (?:(?:public|internal|static|sealed|abstract|partial)\s+)*(?:class|enum)\s+(\w+)')

def existing(src, out):
    names = set()
    out = os.path.abspath(out)
    for root, _, files in os.walk(src):
        if os.path.abspath(root).startswith(out):
            continue
        for f in files:
            if f.endswith('.cs'):
                with open(os.path.join(root, f), encoding='utf-8-sig') as fh:
                    names.update(DECL.findall(fh.read()))
    return names

def trim(lines, skip):
    out, pending, kept, i = [], [], [], 0
    while i < len(lines):
        line = lines[i]
        m = TOP.match(line)
        if m:
            body = [line]
            i += 1
            while lines[i].rstrip('\n') != '  }':
                body.append(lines[i]); i += 1
            body.append(lines[i]); i += 1
            if m.group(1) not in skip:
                out += pending + body
                kept.append(m.group(1))
            pending = []
            continue
        if line.startswith('  ///') or line.startswith('  ['):
            pending.append(line)
        else:
            out += pending + [line]
            pending = []
        i += 1
    text = re.sub(r'\n{3,}', '\n\n', ''.join(out))
    text = re.sub(r'  #region \w+\n\s*  #endregion\n\n?', '', text)
    return text, kept

def main():
    src, outdir, files = sys.argv[1], sys.argv[2], sys.argv[3:]
    skip = existing(src, outdir)
    os.makedirs(outdir, exist_ok=True)
    for f in files:
        with open(f, encoding='utf-8') as fh:
            lines = fh.readlines()
        out, kept = trim(lines, skip)
        name = os.path.basename(f)
        if kept:
            with open(os.path.join(outdir, name), 'w', encoding='utf-8') as fh:
                fh.write(out)
        print(f'{name}: {len(kept)} types kept' + ('' if kept else ', not written'))

main()
